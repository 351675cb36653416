using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media.Abstractions;

namespace GaltaRo.Shared
{
    /// <summary>
    /// ViewModel for the reporting feature.
    /// </summary>
    public class ReportViewModel : BaseViewModel
    { 
        private TeamPhoto _teamPhoto;

        /// <summary>
        /// Gets or sets the team photo.
        /// </summary>
        /// <value>The team photo.</value>
        public TeamPhoto TeamPhoto
        {
            get
            {
                return _teamPhoto;
            }
            set
            {
                SetPropertyChanged(ref _teamPhoto, value);
            }
        }

        private string _emailAddess;

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email
        {
            get
            {
                return _emailAddess;
            }
            set
            {
                SetPropertyChanged(ref _emailAddess, value);
                // IsValidEmail has no setter and no backing field, so its change must be raised
                // here whenever Email changes.
                this.SetPropertyChanged(nameof(IsValidEmail));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GaltaRo.Shared.ReportViewModel"/> is valid email.
        /// </summary>
        /// <value><c>true</c> if is valid email; otherwise, <c>false</c>.</value>
        public bool IsValidEmail
        {
            get {
                // Reads the backing field, so the result reflects the value most recently set
                // through Email.
                return Helpers.IsValidEmail(_emailAddess);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportViewModel"/> class.
        /// </summary>
        public ReportViewModel() 
        {
        }

        /// <summary>
        /// The send report command.
        /// </summary>
        private Command sendReportCommand;

        /// <summary>
        /// Gets the send report command.
        /// </summary>
        /// <value>The send report command.</value>
        public Command SendReportCommand
        {
            get
            {
                return sendReportCommand ?? (sendReportCommand = new Command(async () => await ExecuteSendReportCommand()));
            }
        }

        /// <summary>
        /// Executes the send report command.
        /// </summary>
        /// <returns>The send report command.</returns>
        async Task ExecuteSendReportCommand()
        {
            using(new Busy(this)) {
                try {
                    // The address is passed without a fresh validity check; the only guard is the
                    // disabled button.
                    await PhotoAlbumServices.Instance.ReportAbuse(this.TeamPhoto, Email);
                    // A change of Expired is raised only after a successful report.
                    this.SetPropertyChanged(nameof(Expired));
                } catch (Exception e) {
                    MessagingCenter.Send<BaseViewModel, Exception>(this, Messages.ExceptionOccurred, e);
                }
            }

        }
    }
}
