// Stand-in for the maker's policy reader, as the IXVEVO.Mobile.Shared spelling calls it: the
// Policies document names each policy's registry key and value under HKLM.
using System.Xml;
using Microsoft.Win32;

namespace IXVEVO.Mobile.Shared
{
    public enum enPolicyType
    {
        enGlobal = 0,
    }

    public enum enPolicyReturnCode
    {
        enSuccess = 0,
        eInvalidPolicy = 1,
    }

    public class Policy
    {
        private readonly XmlDocument m_xDoc = new XmlDocument();
        private readonly XmlNamespaceManager m_nsm;

        public Policy(string sPolicies)
        {
            m_xDoc.LoadXml(sPolicies.TrimStart('\uFEFF'));
            m_nsm = new XmlNamespaceManager(m_xDoc.NameTable);
            m_nsm.AddNamespace("p", m_xDoc.DocumentElement.NamespaceURI);
        }

        public enPolicyReturnCode Get(string sName, ref string sValue, ref enPolicyType eType)
        {
            XmlNode xnPolicy = m_xDoc.SelectSingleNode("/p:Policies/p:Policy[p:Name='" + sName + "']", m_nsm);
            if (xnPolicy == null)
                return enPolicyReturnCode.eInvalidPolicy;

            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(xnPolicy.SelectSingleNode("p:RegistryKey", m_nsm).InnerText);
            object oValue = rKey == null ? null : rKey.GetValue(xnPolicy.SelectSingleNode("p:ValueName", m_nsm).InnerText);
            if (rKey != null)
                rKey.Close();
            if (oValue == null)
                return enPolicyReturnCode.eInvalidPolicy;

            sValue = oValue.ToString();
            eType = enPolicyType.enGlobal;
            return enPolicyReturnCode.enSuccess;
        }
    }
}
