using System;

namespace altavel.Models.Drafts
{
    /// <summary>
    /// Base of the new-product drafts. A new draft gets its own id and the time it was made;
    /// saved drafts keep theirs, as deserialization overwrites both.
    /// </summary>
    public class Draft
    {
        public string DraftId { get; set; } = Guid.NewGuid().ToString();

        public string DraftModified { get; set; } = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
    }
}
