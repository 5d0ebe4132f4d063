/*
 * Tests how the main window starts with a working connection, with a broken configuration and when
 * its donation link is clicked. The connected tests build a MainWindow in this application domain
 * and read its Messages and Service. The broken configurations each need their own configuration
 * file, so UnconnectedWindow runs the window in a second application domain and hands the messages
 * back across the boundary.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xrm.Tooling.Connector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The start, its connection, and the donation link.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void MainWindowOpensConnectedOnTheShippedConfiguration()
        {
            using (MainWindow window = new MainWindow())
            {
                // With the connection string shipped with the tests, startup adds no message.
                Assert.Empty(window.Messages);
                Assert.True(((CrmServiceClient)window.Service).IsReady);
            }
        }

        /// <summary>
        /// An empty connectionStrings section and an entry without a Url must each lead to a
        /// message that names the reason.
        /// </summary>
        [Theory]
        [InlineData("", "'CRM' is missing")]
        [InlineData("<add name='CRM' connectionString='AuthType=AD' />", "names no Url")]
        public void WithoutConnectionServiceStaysNullAndButtonsAskToConnect(string connectionStrings, string reason)
        {
            // The program reads its configuration file once per application domain.
            string configurationFile = Path.GetTempFileName();
            File.WriteAllText(configurationFile, "<configuration><connectionStrings>" + connectionStrings + "</connectionStrings></configuration>");
            // Using the same base directory lets the new domain load the test and program
            // assemblies, while ConfigurationFile points it at the temporary file.
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configurationFile };
            AppDomain domain = AppDomain.CreateDomain("Unconnected", null, setup);
            try
            {
                // UnconnectedWindow derives from MarshalByRefObject, so this is a proxy and the
                // call runs inside the new domain.
                UnconnectedWindow window = (UnconnectedWindow)domain.CreateInstanceAndUnwrap(typeof(UnconnectedWindow).Assembly.FullName, typeof(UnconnectedWindow).FullName);
                string[] messages = window.StartAndLoadEntities();
                // Three messages are expected: the startup reason, the reply to the click, and
                // whether a service exists.
                Assert.Equal(3, messages.Length);
                Assert.Contains(reason, messages[0]);
                Assert.Equal("Please connect to CRM instance.", messages[1]);
                Assert.Equal(bool.FalseString, messages[2]);
            }
            finally
            {
                // Unloading in finally removes the domain and the temporary file even when an
                // assertion fails.
                AppDomain.Unload(domain);
                File.Delete(configurationFile);
            }
        }

        /// <summary>
        /// Starts the main window in an application domain of its own configuration file.
        /// </summary>
        public class UnconnectedWindow : MarshalByRefObject
        {
            /// <summary>
            /// Returns the messages shown, then whether the window holds a service.
            /// </summary>
            public string[] StartAndLoadEntities()
            {
                using (MainWindow window = new MainWindow())
                {
                    // Without a service, this click is expected to ask the user to connect.
                    window.Click("LoadEntityImage");
                    // A null service gives "False", the same string as bool.FalseString.
                    window.Messages.Add((window.Service != null).ToString());
                    return window.Messages.ToArray();
                }
            }
        }

        [Fact]
        public void DonateLinkShowsTheDonateDialog()
        {
            using (MainWindow window = new MainWindow())
            {
                LinkLabel link = window.Get<LinkLabel>("linkLabel1");
                // The click is raised through the first link of the label, and the window must
                // record only "Donate".
                window.Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
                Assert.Equal("Donate", Assert.Single(window.Messages));
            }
        }
    }
}
