using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class Resources
    {
        /// <summary>
        /// The numbers are what the service gets as res=.
        /// </summary>
        public enum PHOTO_RESOLUTION
        {
            LoRes = 1,
            HiRes = 2
        }
    }

    /// <summary>
    /// A service answer: status is one of ErrorCodes, data an array of rows or an object.
    /// </summary>
    public class BaseReponseObject
    {
        public string status { get; set; }
        public object data { get; set; }
    }

    public static class ErrorCodes
    {
        public const string OK = "OK";
        public const string EXPIRED = "EXPIRED";
        public const string ERROR = "ERROR";
    }

    public static class Helpers
    {
        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }

    public class ThemedNavigationPage : NavigationPage
    {
        public ThemedNavigationPage(Page root) : base(root)
        {
        }
    }
}
