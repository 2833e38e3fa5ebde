// Stand-in for the maker's sign-in and licence service (AshFirebase), which is not to be had here.
// It always refuses: no user is found by e-mail, and nobody is signed in.
using System;
using AshFirebase.Interfaces;
using AshFirebase.Models;

namespace AshFirebase.Models
{
    public class AuthUser
    {
    }

    public class UserInfo
    {
        public DateTime EndDate { get; set; }
    }
}

namespace AshFirebase.Interfaces
{
    public interface IAuthorizationManager
    {
        bool IsUserAuthorized();
    }
}

namespace AshFirebase.Services
{
    public class FirebaseConfigService
    {
        /// <summary>The licence server stand-in knows no user: every e-mail is refused.</summary>
        public UserInfo GetUserByEmail(string email) => null;
    }
}

namespace AshFirebase.Management
{
    public class AuthorizationManager : IAuthorizationManager
    {
        /// <summary>Nobody is signed in.</summary>
        public bool IsUserAuthorized() => false;
    }
}
