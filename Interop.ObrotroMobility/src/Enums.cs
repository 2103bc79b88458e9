namespace ObrotroMobility
{
    // The typelib's enums that ISession's members take and return. No caller uses a member of them and
    // the typelib's values are not known here, so they are declared without members.
    public enum CMP_SESSION_STATE
    {
    }

    public enum CMP_SESSION_OPTION
    {
    }

    public enum CMP_ERROR_ID
    {
    }
}
