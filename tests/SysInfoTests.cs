using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using System.Threading;
using HandlersStrings;
using MelveVik;
using Xunit;

namespace Tests
{
    // The System Information rows and their labels.
    public class SysInfoTests
    {
        static readonly string SysInfoFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MellaDor", "HP HotKey Support", "SysInfo.xml");

        private static string[] Rows(string sXml)
        {
            if (sXml == null)
            {
                File.Delete(SysInfoFile);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SysInfoFile));
                File.WriteAllText(SysInfoFile, sXml);
            }
            try
            {
                return new mySysInfo().Select(row => row.Name + "|" + row.Data).ToArray();
            }
            finally
            {
                File.Delete(SysInfoFile);
            }
        }

        [Fact]
        public void RowsComeFromSysInfoXml()
        {
            string[] rows = Rows("<SysInfo><SERIAL_NUMBER>plain</SERIAL_NUMBER><BIOS_VERSION><![CDATA[F.10]]></BIOS_VERSION>" +
                "<RELEASE_DATE><![CDATA[01/02/2024]]></RELEASE_DATE><PRODUCT_NAME><![CDATA[Book 14]]></PRODUCT_NAME>" +
                "<TOTAL_MEMORY><![CDATA[8 GB]]></TOTAL_MEMORY><KBC_REVISION><![CDATA[42.1]]></KBC_REVISION></SysInfo>");
            Assert.Equal(new[] { "Product Name |Book 14", "Total Memory |8 GB", "BIOS Version |F.10 - 01/02/2024", "KBC Revision |42.1" }, rows);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<SysInfo><PROCESSOR_NAME><![CDATA[From file]]></PROCESSOR_NAME></SysInfo>")]
        public void RowsComeFromPlatformWithoutValidFile(string sXml)
        {
            string sCpu = File.ReadLines("/proc/cpuinfo").First(l => l.StartsWith("model name"));
            Assert.Contains("Processor Name |" + sCpu.Substring(sCpu.IndexOf(':') + 1).Trim(), Rows(sXml));
        }

        [Fact]
        public void StartupUriNamesACompiledPage()
        {
            string sAppXaml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "MelveVik", "app.xaml");
            string sStartupUri = (string)XElement.Load(sAppXaml).Attribute("StartupUri");
            using (ResourceReader reader = new ResourceReader(typeof(mySysInfo).Assembly.GetManifestResourceStream("MelveVik.g.resources")))
            {
                string[] pages = reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
                Assert.Contains(Path.ChangeExtension(sStartupUri, ".baml").ToLowerInvariant(), pages);
            }
        }

        [Fact]
        public void StringsGiveLabelPlaceholderAndTaiwanForHongKong()
        {
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                CaslStrings strings = new CaslStrings();
                Assert.Equal("Serial Number ", strings.GetString("IDS_SERIAL_NUMBER"));
                Assert.Equal("<<<String for 'IDS_NONE' where culture is English (United States) not found.>>>", strings.GetString("IDS_NONE"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-HK");
                Assert.Equal("zh-TW", new CaslStrings().CI.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }
    }
}
