/*
 * Checks text fields with regular expressions and a numeric range. Each method returns false for
 * null input and never throws on it.
 */
using System;
using System.Text.RegularExpressions;

namespace altavel.Helpers
{
    public static class Validation
    {
        public static bool IsEmail(string email)
        {
            string expression = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
            // The null-or-empty check comes first, so Regex.IsMatch never receives null. Matching
            // ignores case.
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, expression, RegexOptions.IgnoreCase);
        }

        public static bool IsPhoneNumber(string phoneNumber)
        {
            if (phoneNumber == null)
                return false;

            // Accepts an optional leading plus and must end in a digit. For example, "+44 (20)
            // 7946 0958" splits into "+", "44 ", "(20)", " 7946 095" and "8".
            string pattern = @"^\+?(\d[\d-. ]+)?(\([\d-. ]+\))?[\d-. ]+\d$";
            Match match = Regex.Match(phoneNumber, pattern);
            return match.Success;
        }

        public static bool IsValidProductionYear(string year)
        {
            int yearNumber = 0;
            // A failed parse leaves yearNumber at 0, which the range check below rejects.
            int.TryParse(year, out yearNumber);

            // Valid years run from 1000 up to the current year: "999" fails, "1000" passes, and
            // any year after DateTime.Now.Year fails.
            return DateTime.Now.Year >= yearNumber && yearNumber > 999;
        }
    }
}
