/*
 * Holds the session key names under which the accessor stores each claim-derived value, each
 * string equal to its constant's name.
 */
namespace WelsaDex.Session.Constants;

internal class Session
{
    #region Keys    

    public const string CONST_ACCESS_TOKEN = "CONST_ACCESS_TOKEN";
    public const string CONST_AUDIENCE_ID = "CONST_AUDIENCE_ID";
    public const string CONST_CLIENT_ID = "CONST_CLIENT_ID";
    public const string CONST_USER_ID = "CONST_USER_ID";
    public const string CONST_USER_ROLES = "CONST_USER_ROLES";
    public const string CONST_USER_PERMISSIONS = "CONST_USER_PERMISSIONS";
    public const string CONST_APP_ID = "CONST_APP_ID";
    public const string CONST_IMPERSONATED_ADMIN_ID = "CONST_IMPERSONATED_ADMIN_ID";
    /// <summary>
    /// SmartSession reads this key to decide whether any context was stored.
    /// </summary>
    public const string CONST_SESSION_ID = "CONST_SESSION_ID";
    #endregion
}
