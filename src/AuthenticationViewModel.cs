/*
 * Signs a user in with the code typed into the PinEntry and signs them out again, keeping the
 * result in the shared Settings instance. LoginCommand strips the entry's placeholder, asks
 * UsermodelServices for the user, saves it and sends AuthenticationComplete with App.Current as
 * sender. Every failure, including an empty or rejected code, goes out as an ExceptionOccurred
 * message instead of leaving the command. Logout clears the user and team state in Settings.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GaltaRo.Shared;

[assembly: Dependency(typeof(AuthenticationViewModel))]
namespace GaltaRo.Shared
{
    public class AuthenticationViewModel : BaseViewModel
    {
        string _code;

        /// <summary>
        /// The text of the PinEntry, which starts with its placeholder character.
        /// </summary>
        public string Code
        {
            get { return _code; }
            set { SetPropertyChanged(ref _code, value); }
        }

        Command loginCommand;

        public Command LoginCommand
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same Command
                // instance.
                return loginCommand ?? (loginCommand = new Command(async () => await ExecuteLoginCommand()));
            }
        }

        /// <summary>
        /// A rejected or empty code is reported as InvalidCredentialsException through
        /// ExceptionOccurred; a valid one is stored and App opens the start page.
        /// </summary>
        async Task ExecuteLoginCommand()
        {
            using (new Busy(this))
            {
                try
                {
                    // Every occurrence of PinEntry.EmptyKey is removed and the rest trimmed. For
                    // example, EmptyKey followed by " 1234 " becomes "1234", while a null Code
                    // becomes empty and skips the service call.
                    var code = (Code ?? string.Empty).Replace(PinEntry.EmptyKey, string.Empty).Trim();
                    var user = code.Length == 0 ? null : await UsermodelServices.Instance.Login(code);
                    if (user == null)
                    {
                        throw new InvalidCredentialsException(code);
                    }

                    Settings.Instance.User = user;
                    Settings.Instance.Save();
                    MessagingCenter.Send<App>(App.Current, Messages.AuthenticationComplete);
                }
                catch (Exception e)
                {
                    MessagingCenter.Send<BaseViewModel, Exception>(this, Messages.ExceptionOccurred, e);
                }
            }
        }

        /// <summary>
        /// All signed-in state is reset and persisted with one Save. Clients is cleared in place
        /// rather than replaced, so anything holding that collection sees it empty.
        /// </summary>
        public void Logout()
        {
            Settings.Instance.User = null;
            Settings.Instance.Team = null;
            Settings.Instance.Clients.Clear();
            Settings.Instance.PossibleClients = null;
            Settings.Instance.Expired = false;
            Settings.Instance.Save();
        }
    }
}
