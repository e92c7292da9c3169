// Stands in for the maker's library AbRegistration. Registration is a sign-in service that is
// not part of this build, so no user is ever registered.
namespace AbRegistration
{
    public static class AbRegistrationFacade
    {
        /// <summary>
        /// Always null: no user is registered.
        /// </summary>
        public static string GetUserEmail()
        {
            return null;
        }

        /// <summary>
        /// Always null: no user is registered.
        /// </summary>
        public static string GetUserId()
        {
            return null;
        }
    }
}
