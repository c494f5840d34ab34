using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using hphksVer;
using Xunit;

namespace Tests
{
    // The validator window as /verify builds it, and the signature check.
    public class ValidatorTests
    {
        readonly string m_sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hphksVerTest", Guid.NewGuid().ToString("N"))).FullName;

        private string Write(string sName, string sText)
        {
            string sPath = Path.Combine(m_sDir, sName);
            File.WriteAllText(sPath, sText);
            return sPath;
        }

        // Signs as the signer does, with the private key that lives in tests/ only.
        private static void Sign(string sFile)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.FromXmlString(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(ValidatorTests).Assembly.Location), "data", "signer.key.xml")));
                byte[] bySignature = rsa.SignData(File.ReadAllBytes(sFile), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                File.WriteAllText(sFile + ".hpsign", Convert.ToBase64String(bySignature));
            }
        }

        private static string Md5(string sFile)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(File.ReadAllBytes(sFile)).Select(b => b.ToString("x2")));
        }

        private static T Get<T>(Form form, string sField)
        {
            return (T)typeof(CFileValidtorForm).GetField(sField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Puts the list's path in the box (unless null; "" clears it), leaves it and clicks Update; gives the
        // grid's rows as File|Status|SignFile and the SoftPaq labels.
        private static string[] Update(string sList, out string sSoftPaq)
        {
            using (CFileValidtorForm form = new CFileValidtorForm())
            {
                form.Show();
                if (sList != null)
                {
                    TextBox tb = Get<TextBox>(form, "tbInputFile");
                    tb.Text = sList;
                    typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tb, new object[] { EventArgs.Empty });
                }
                Get<Button>(form, "btnUpdate").PerformClick();
                sSoftPaq = string.Join("|", new[] { "lblSoftPaqNumber", "lblSoftPaqName", "lblSoftPaqVersion" }.Select(s => Get<Label>(form, s).Text));
                return Get<DataGridView>(form, "dgvResults").Rows.Cast<DataGridViewRow>()
                    .Select(r => Path.GetFileName(((string)r.Cells["File"].Value).Replace('\\', '/')) + "|" + r.Cells["Status"].Value + "|" + r.Cells["SignFile"].Value).ToArray();
            }
        }

        [Fact]
        public void UpdateChecksEveryListedFile()
        {
            Sign(Write("signed.dll", "signed"));
            Write("badsign.dll", "bad");
            File.WriteAllText(Path.Combine(m_sDir, "badsign.dll.hpsign"), Convert.ToBase64String(new byte[256]));
            Write("changed.dll", "changed");
            Write("hpqwmiex.exe", "service");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\hpqwmiex", "Status", 1);
            string[][] files =
            {
                new[] { "signed.dll", Md5(Path.Combine(m_sDir, "signed.dll")) },
                new[] { "badsign.dll", "0x" + Md5(Path.Combine(m_sDir, "badsign.dll")) },
                new[] { "changed.dll", "00112233445566778899aabbccddeeff" },
                new[] { "missing.dll", "00" },
                new[] { "signed.dll.hpsign", Md5(Path.Combine(m_sDir, "signed.dll.hpsign")) },
                new[] { "hpqwmiex.exe", Md5(Path.Combine(m_sDir, "hpqwmiex.exe")) },
            };
            string sList = Write("list.xml", "<FileList><Softpaq><Number>sp123</Number><Name>Test Paq</Name><Version>2.1</Version></Softpaq>" +
                string.Concat(files.Select((f, i) => "<FileInfo><Index>" + i + "</Index><TargetDir>" + m_sDir + "</TargetDir><File>" + f[0] + "</File><md5>" + f[1] + "</md5></FileInfo>")) +
                "</FileList>");

            string sSoftPaq;
            string[] rows = Update(sList, out sSoftPaq);

            Assert.Equal("sp123|Test Paq|2.1", sSoftPaq);
            Assert.Equal(new[]
            {
                "signed.dll|OK|HPSigned",
                "badsign.dll|OK|HPSigned Failed",
                "changed.dll|Md5 mismatch|HPSigned Not found",
                "missing.dll|File Doesn't exist|HPSigned Not found",
                "signed.dll.hpsign|OK|N/A",
                "hpqwmiex.exe|Not Running|HPSigned Not found",
            }, rows);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void UpdateWithoutChosenFileUsesEmbeddedList(string sList)
        {
            string sSoftPaq;
            string[] rows = Update(sList, out sSoftPaq);
            Assert.Equal("1|IXVEVO Hotkey Support|1.0.0.0", sSoftPaq);
            Assert.Contains("CaslHotkey.dll|File Doesn't exist|HPSigned Not found", rows);
            Assert.Equal(5, rows.Length);
        }

        [Fact]
        public void SignatureHoldsOnlyForTheSignedBytes()
        {
            string sFile = Write("file.dll", "original");
            Assert.False(Validate.IsValidSignature(sFile));
            Sign(sFile);
            Assert.True(Validate.IsValidSignature(sFile));
            File.WriteAllText(sFile, "originaL");
            Assert.False(Validate.IsValidSignature(sFile));
            File.WriteAllText(sFile + ".hpsign", "not base64!");
            Assert.False(Validate.IsValidSignature(sFile));
        }
    }
}
