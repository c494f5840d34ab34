// Stand-in for the maker's policy reader, as the HP.Mobile.Shared spelling calls it: a policy is
// a value of the given registry root under HKLM.
using Microsoft.Win32;

namespace HP.Mobile.Shared
{
    public enum enPolicyType
    {
        Folder = 0,
    }

    public enum enPolicyReturnCode
    {
        SUCCESS = 0,
        NotFound = 1,
    }

    public class Policy
    {
        private readonly string m_sRoot;

        public Policy(string sRoot)
        {
            m_sRoot = sRoot;
        }

        public enPolicyReturnCode Get(string sName, out string sValue, out enPolicyType eType)
        {
            sValue = null;
            eType = enPolicyType.Folder;
            object oValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + m_sRoot, sName, null);
            if (oValue == null)
                return enPolicyReturnCode.NotFound;
            sValue = oValue.ToString();
            return enPolicyReturnCode.SUCCESS;
        }
    }
}
