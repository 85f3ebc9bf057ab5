// Stand-in for the FlowGroup.Crypto MD5 library of the Compact Framework, which no registry
// serves: only the members that frmMain calls, handing on to System.Security.Cryptography.
namespace FlowGroup.Crypto
{
	public abstract class MD5
	{
		public abstract byte[] ComputeHash(byte[] buffer);
	}

	public class MD5CryptoServiceProvider : MD5
	{
		public static MD5 Create()
		{
			return new MD5CryptoServiceProvider();
		}

		public override byte[] ComputeHash(byte[] buffer)
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				return md5.ComputeHash(buffer);
			}
		}
	}
}
