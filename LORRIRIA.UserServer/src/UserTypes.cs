namespace LORRIRIA.UserServer
{
    /// <summary>
    /// Values of LoginResponse.UserType. Internal users have no subscription end date.
    /// </summary>
    public static class UserTypes
    {
        public const int Internal = 1;
    }
}
