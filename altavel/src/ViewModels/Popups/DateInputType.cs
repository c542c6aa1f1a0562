/*
 * Enumerates date input kinds in the popups namespace; ManufacturingDate is its only member.
 */
using altavel.Models;
using altavel.Services.Interfaces;

namespace altavel.ViewModels.Popups
{
	public enum DateInputType { ManufacturingDate }
}
