/*
 * Exercises the server configuration's validation, XML loading and saving. Check is given one
 * valid value and several copies that each break a single field. LoadByXMLPath is shown to write a
 * default file where none exists and to read back a hand-edited one. Current and Save are shown to
 * round-trip through CfgPath, and that test restores the shared file's port in finally.
 */
using System.IO;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class ServerConfigurationTests
    {
        /// <summary>
        /// Builds a configuration that Check accepts; each failing case below starts from a fresh
        /// copy and breaks just one field, so each throw comes from that field alone.
        /// </summary>
        private static ServerConfiguration Valid()
        {
            return new ServerConfiguration { IP = "10.77.0.2", ListenPort = 6100, WebPort = 6101 };
        }

        [Fact]
        public void Check_AcceptsALanAddressAndRefusesLoopbackLowPortsAndEmptyFields()
        {
            ServerConfiguration.Check(Valid());

            Assert.Throws<ExSys>(() => ServerConfiguration.Check(null));
            // A default-constructed configuration must fail, so at least one field that Check
            // requires has no usable default.
            Assert.Throws<ExSys>(() => ServerConfiguration.Check(new ServerConfiguration()));
            var cfg = Valid(); cfg.IP = "";
            Assert.Throws<ExSys>(() => ServerConfiguration.Check(cfg));
            cfg = Valid(); cfg.IPMask = null;
            Assert.Throws<ExSys>(() => ServerConfiguration.Check(cfg));
            cfg = Valid(); cfg.IP = "not an address";
            Assert.Throws<ExSys>(() => ServerConfiguration.Check(cfg));
            // A ListenPort of 1024 is refused, so ports at or below it fail while Valid's values
            // pass; the WebPort of 80 below fails the same way.
            cfg = Valid(); cfg.ListenPort = 1024;
            Assert.Throws<ExSys>(() => ServerConfiguration.Check(cfg));
            cfg = Valid(); cfg.WebPort = 80;
            Assert.Throws<ExSys>(() => ServerConfiguration.Check(cfg));
        }

        [Fact]
        public void LoadByXMLPath_WritesDefaultsWhenMissing_AndReadsASavedFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string path = Path.Combine(dir, "ServerConfiguration.xml");
            try
            {
                // The random temp directory does not exist yet, so this call must create it and
                // write defaults: the listen port shown, and a web URL built from the loopback IP
                // and WebPort.
                ServerConfiguration created = ServerConfiguration.LoadByXMLPath(path);
                Assert.True(File.Exists(path));
                Assert.Equal(6100, created.ListenPort);
                Assert.Equal("http://127.0.0.1:6101/sw.aspx", created.WebURL);

                // Swaps the default loopback IP for a LAN address in the saved XML, so the second
                // load proves values come from the file rather than from defaults, and the edited
                // file then passes Check.
                File.WriteAllText(path, File.ReadAllText(path).Replace("<IP>127.0.0.1</IP>", "<IP>10.77.0.2</IP>"));
                ServerConfiguration loaded = ServerConfiguration.LoadByXMLPath(path);
                Assert.Equal("10.77.0.2", loaded.IP);
                ServerConfiguration.Check(loaded);
            }
            finally
            {
                // The recursive delete removes the generated XML together with its directory, even
                // when an assertion failed.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Current_IsReadFromAppData_AndSaveWritesItBack()
        {
            ServerConfiguration current = ServerConfiguration.Current;
            Assert.True(File.Exists(ServerConfiguration.CfgPath));
            int port = current.ListenPort;
            try
            {
                // Changes the shared Current instance in place; finally puts the old port back and
                // saves again, so a failed assertion does not leave the altered port on disk.
                current.ListenPort = 6200;
                current.Save();
                Assert.Equal(6200, ServerConfiguration.LoadByXMLPath(ServerConfiguration.CfgPath).ListenPort);
            }
            finally
            {
                current.ListenPort = port;
                current.Save();
            }
        }
    }
}
