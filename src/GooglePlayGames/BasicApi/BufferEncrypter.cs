using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// A function that encrypts or decrypts a byte buffer. Used to encrypt the snapshot data
	/// before uploading to the cloud (thus encrypted at rest) and to decrypt the snapshot data
	/// after downloading from the cloud. The first argument is a flag that is set to true if
	/// the data must be encrypted (true means encrypt (OnUpload), false means decrypt (OnDownload)).
	/// The second argument is the data to encrypt/decrypt. The function must return an encrypted
	/// byte sequence if the first argument is true, or a decrypted byte sequence if the first argument
	/// is false.
	///
	/// <para>
	/// It is VERY IMPORTANT that the encryption function produces output that is always
	/// deterministic when the decryption function is applied to it. That is, for any byte sequence
	/// x, Decrypt(Encrypt(x)) must be equal to x.
	/// </para>
	///
	/// <para>
	/// To avoid end-user account problems, it is important that your encryption algorithm be
	/// completely deterministic, that is, it must not include timestamps or anything else that
	/// could cause variation in the output, based on the same input value.
	/// </para>
	/// </summary>
	public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
