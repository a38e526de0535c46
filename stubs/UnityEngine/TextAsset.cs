// Stand-in for UnityEngine.TextAsset: the contents of a text file under Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset(byte[] data) { this.data = data; }

		public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
	}
}
