/*
 * Calls the app's service singletons directly, with no pages. It checks how an expired activity
 * sets and clears Settings.Instance.Expired, that a wrong code or a changed GALTARO_API_KEY is
 * refused, what Settings keeps across a restart, and how UserViewModel follows an expired answer.
 * The user stored in Settings.Instance decides which code each call is made as, so the tests swap
 * users between calls.
 */
using System;
using System.Linq;
using GaltaRo.Shared;
using Xunit;

namespace GaltaRo.Tests
{
    /// <summary>
    /// The app's services against the service stand-in, and what Settings keeps.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void AClosedActivityAnswersExpiredUntilItIsReopened()
        {
            TestHost.Reset();
            // Closing and reopening are done as user 7001, while the effect on Expired is seen
            // through calls made as 1001.
            Settings.Instance.User = new UserModel { Code = "7001", Id = "900" };
            Assert.True(UsermodelServices.Instance.SetActivityExpired(1001).Result);

            // Expired is cleared first, so a true value after Login can only come from the login
            // answer.
            Settings.Instance.Expired = false;
            Settings.Instance.User = new UserModel { Code = "1001", Id = "1001" };
            Assert.Equal("1001", UsermodelServices.Instance.Login("1001").Result.Id);
            Assert.True(Settings.Instance.Expired);

            Settings.Instance.User = new UserModel { Code = "7001", Id = "900" };
            Assert.True(UsermodelServices.Instance.ReopenActivity(1001).Result);
            Assert.False(Settings.Instance.Expired);
            Settings.Instance.User = new UserModel { Code = "1001", Id = "1001" };
            // After reopening, another call as 1001 must leave Expired false.
            TeamsServices.Instance.GetTeamsByActivityId(1001).Wait();
            Assert.False(Settings.Instance.Expired);
        }

        [Fact]
        public void ABadSignatureOrCodeIsRefused()
        {
            TestHost.Reset();
            Assert.Null(UsermodelServices.Instance.Login("4242").Result);

            // With another key in GALTARO_API_KEY, a valid code gives null at login. A later
            // request then fails with 403, wrapped in the AggregateException thrown by Wait.
            Environment.SetEnvironmentVariable("GALTARO_API_KEY", "another key");
            try
            {
                Assert.Null(UsermodelServices.Instance.Login("7001").Result);
                Settings.Instance.User = new UserModel { Code = "7001", Id = "900" };
                var error = Assert.Throws<AggregateException>(() => UsermodelServices.Instance.GetCustomersByDate(DateTime.Today).Wait());
                Assert.Equal("403: Ongeldige handtekening", error.InnerException.Message);
            }
            finally
            {
                // The variable is cleared in finally, so later tests do not run with the other
                // key.
                Environment.SetEnvironmentVariable("GALTARO_API_KEY", null);
            }
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            TestHost.Reset();
            Settings.Instance.User = new UserModel { Code = "1001", Id = "1001" };
            Settings.Instance.SetTeam(new Team { TeamId = 1, ActivityId = 1001, Name = "Team 1" });
            var client = new Client { RelationId = 501, ActivityId = 1001, Name = "Contoso BV" };
            Settings.Instance.AddClient(client);
            // A second client with the same RelationId 501 still leaves a single client after the
            // restarts.
            Settings.Instance.AddClient(new Client { RelationId = 501 });
            Settings.Instance.Team.AddPhoto("a.jpg", "a_thumbnail.jpg", "a_tile.jpg", Location.DefaultLocation);
            Settings.Instance.Save();

            // Read back and saved again, as each start does: the client's name must not change.
            TestHost.Restart();
            Settings.Instance.Save();
            TestHost.Restart();

            Assert.False(Settings.Instance.User.IsSupervisor);
            Assert.Equal("Team 1", Settings.Instance.Team.Name);
            Assert.Equal("a_thumbnail.jpg", Settings.Instance.Team.PhotoGallery.Single().ThumbnailPath);
            // After two save-and-load rounds the stored name has gained one leading *, not one per
            // round.
            Assert.Equal("*Contoso BV", Settings.Instance.Clients.Single().Name);
        }

        [Fact]
        public void AnExpiredAnswerTurnsTheViewModelsExpiredViewOn()
        {
            // Reset marks the first activity in the service data as expired before the view model
            // is created.
            TestHost.Reset(data => data["activities"][0]["expired"] = true);
            Settings.Instance.User = new UserModel { Code = "1001", Id = "1001" };
            var viewModel = new UserViewModel();
            // IsNotExpired starts true. Nothing else is called after the constructor, so the
            // expired answer it loads must flip the value and raise PropertyChanged for
            // IsNotExpired.
            Assert.True(viewModel.IsNotExpired);
            var raised = false;
            viewModel.PropertyChanged += (sender, e) => raised |= e.PropertyName == nameof(viewModel.IsNotExpired);

            Assert.True(TestHost.Run(() => raised));
            Assert.True(Settings.Instance.Expired);
            Assert.False(viewModel.IsNotExpired);
        }
    }
}
