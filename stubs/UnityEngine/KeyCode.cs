// Stand-in for UnityEngine.KeyCode: the keys the scripts and the player name.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape, DoubleQuote, Quote, BackQuote, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, F, G, Q, R, Y,
		KeypadMinus, KeypadPlus, UpArrow, DownArrow, RightArrow, LeftArrow,
		JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11
	}
}
