/*
 * Pairs a field id with a HiddenFieldType; HiddenFieldSet in Field.cs is a list of these. It only
 * stores data.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class HiddenField
    {
        private String fieldID;
        private HiddenFieldType type;

        public String FieldID
        {
            get { return fieldID; }
            set { fieldID = value; }
        }

        public HiddenFieldType Type
        {
            get { return type; }
            set { type = value; }
        }
    }
}
