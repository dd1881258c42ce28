/*
 * Computes the MD5 of a file in the application's Files folder once, at construction, as lowercase
 * hex. The file is picked by its KP_FN_QNX number, and the hash is kept together with a command
 * string for checking the hash on a device. SaveHash records integer ids in a set, and
 * FileAlreadyUpToDate answers true for those ids for the life of the object. GetFileData reads the
 * file again on each call instead of reusing the hashed bytes.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Melnoro.IKPBasis.Files
{
	public class KPFileChecksumStorage
	{
		private readonly HashSet<int> _lastHashes;
		private readonly string _md5Hash;
		private readonly string _getHashCommand;
		private readonly KP_FN_QNX _fileNumber;

		public KPFileChecksumStorage(KP_FN_QNX fileNumber, string getCheckSummCommand)
		{
			_fileNumber = fileNumber;
			_lastHashes = new HashSet<int>();
			_getHashCommand = getCheckSummCommand;
			var fileData = FolderFiles.FileBytesByName(KP_FN_QNX_Consts.GetFileName(_fileNumber));
			using (MD5 md5 = MD5.Create())
			{
				_md5Hash = string.Empty;
				try
				{
					// A missing file makes FileBytesByName return null, so ComputeHash throws
					// ArgumentNullException and the hash stays an empty string.
					byte[] hash = md5.ComputeHash(fileData);

					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < hash.Length; i++)
						sb.Append(hash[i].ToString("x2"));

					_md5Hash = sb.ToString();
				}
				catch (System.ArgumentNullException)
				{
					_md5Hash = string.Empty;
				}
				catch (System.ObjectDisposedException)
				{
					_md5Hash = string.Empty;
				}
				catch (System.ArgumentOutOfRangeException)
				{
					_md5Hash = string.Empty;
				}
			}
		}

		public string GetMD5Hash()
		{
			return _md5Hash;
		}

		public string GetCommandCheckHashOnDevice()
		{
			return _getHashCommand;
		}

		public byte[] GetFileData()
		{
			return FolderFiles.FileBytesByName(KP_FN_QNX_Consts.GetFileName(_fileNumber));
		}

		public bool FileAlreadyUpToDate(int id)
		{
			return _lastHashes != null && _lastHashes.Contains(id);
		}

		public void SaveHash(int id)
		{
			if (!_lastHashes.Contains(id))
				_lastHashes.Add(id);
		}
	}
}
