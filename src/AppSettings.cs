public static class AppSettings
{
    // Read permissions for the profile fields that MyProfileScreen fills from Facebook.
    public const string FbScopeList = "public_profile,email,user_birthday,user_gender";
}
