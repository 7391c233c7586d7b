using System.Collections.Generic;

namespace Velrato.Security.Authorization
{
    /// <summary>
    /// A rule that decides whether a user may perform an action with the given arguments.
    /// </summary>
    public interface IAccessRule
    {
        bool IsValidForAction(string action);

        bool CanPerformAction(string action, Dictionary<string, object> args, string userId);
    }

    public enum ReadDataFieldAccessRuleMode
    {
        AllowAccess,
        DenyAccess
    }
}
