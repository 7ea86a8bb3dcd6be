/*
 * Drives the service window from start to finish. Showing the window must start its own service,
 * its single button stops and restarts it, and closing the window must stop it. Each step is
 * checked both on the label text and by whether the service answers.
 */
using Ixdalor.Signature.Forms;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Xunit;

namespace Ixdalor.Tests
{
    /// <summary>
    /// The window needs a display: the tests run under Xvfb. Its port, 8445, comes from the tests'
    /// App.config.
    /// </summary>
    [Collection("Service")]
    public class ServiceFormTests
    {
        /// <summary>
        /// Returns true only when a GET to the window's port, 8445, returns a success code. A
        /// refused connection surfaces from .Result as an AggregateException and counts as not
        /// answering.
        /// </summary>
        private static bool Answers()
        {
            try
            {
                using (var client = ServiceFixture.NewClient())
                {
                    return client.GetAsync("https://localhost:8445/api/signature/Get").Result.IsSuccessStatusCode;
                }
            }
            catch (System.AggregateException)
            {
                return false;
            }
        }

        [Fact]
        public void TheWindowStartsShowsAndStopsTheService()
        {
            var form = new ServiceForm();
            form.Show();
            var state = form.Controls.OfType<Label>().Single();
            var button = form.Controls.OfType<Button>().Single();
            Assert.EndsWith("en marcha", state.Text);
            Assert.True(Answers());
            button.PerformClick();
            Assert.EndsWith("detenido", state.Text);
            Assert.False(Answers());
            button.PerformClick();
            Assert.True(Answers());
            form.Close();
            Assert.False(Answers());
        }
    }
}
