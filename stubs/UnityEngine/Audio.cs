// Stand-in for UnityEngine.AudioSource and AudioClip: settings only, no sound.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public float pitch = 1f;
		public float pan;

		public void Play() { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
