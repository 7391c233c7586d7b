/*
 * Decides whether one user may read one named data field. The rule applies only to the "ReadField"
 * action, and when the user id and the "FieldName" argument both match, the configured mode
 * decides the outcome.
 */
using System.Collections.Generic;

namespace Velrato.Security.Authorization
{
    public class ReadDataFieldAccessRule : IAccessRule
    {
        private string fieldName;
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }
        private string userId;

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        private ReadDataFieldAccessRuleMode accessMode;

        public ReadDataFieldAccessRuleMode AccessMode
        {
            get { return accessMode; }
            set { accessMode = value; }
        }

        #region IAccessRule Members

        public bool IsValidForAction(string action)
        {
            return action == "ReadField";
        }

        public bool CanPerformAction(string action, Dictionary<string, object> args, string userId)
        {

            // Matching uses exact, case-sensitive string equality; a null args dictionary or a
            // null "FieldName" value throws here.
            if (UserId == userId && IsValidForAction(action) && args.ContainsKey("FieldName") && args["FieldName"].ToString() == FieldName)
            return accessMode == ReadDataFieldAccessRuleMode.AllowAccess  ;

            // Requests the rule does not match are allowed, so only a match with a mode other than
            // AllowAccess returns false.
            return true;
        }

        #endregion
    }
}
