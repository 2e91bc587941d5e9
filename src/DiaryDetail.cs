/*
 * Data holder that pairs a Key with a Value, a phone and an extended text, plus Old-prefixed
 * copies of those three, identified by ID and DiaryID; it has no logic of its own.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Stavebni_Denik
{
    public class DiaryDetail
    {
        public int ID { get; set; }
        public int DiaryID { get; set; }
        public bool Initial { get; set; }
        public bool Changed { get; set; }
        public DateTime DateTime { get; set; }

        public string Key { get; set; }
        public string Value { get; set; }
        public string Phone { get; set; }
        public string ValueExtended { get; set; }

        public string OldValue { get; set; }
        public string OldPhone { get; set; }
        public string OldValueExtended { get; set; }

        public DiaryDetail() { }

        /// <summary>
        /// Sets only the four text fields; ID and DiaryID stay 0, DateTime stays DateTime.MinValue,
        /// Initial and Changed stay false and the Old fields stay null.
        /// </summary>
        public DiaryDetail(string key, string value, string value_extended, string phone)
        {
            this.Key = key;
            this.Value = value;
            this.ValueExtended = value_extended;
            this.Phone = phone;
        }
    }
}
