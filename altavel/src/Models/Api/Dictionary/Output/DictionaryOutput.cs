using System.Collections.Generic;

namespace altavel.Models.Api.Dictionary.Output
{
    /// <summary>
    /// The key/value entries of one dictionary; Code 2 means success.
    /// </summary>
    public class DictionaryOutput
    {
        /// <summary>
        /// The dictionaries that can be asked for; the name is sent as the dictionaryType value.
        /// </summary>
        public enum DictionaryType
        {
            INSTALL_STATUS,
            PAYMENT
        }

        public int Code { get; set; }

        public string Description { get; set; }

        public List<DictionaryItem> Items { get; set; }

        public class DictionaryItem
        {
            public string Key { get; set; }

            public string Value { get; set; }
        }
    }
}
