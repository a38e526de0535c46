/*
 * Lists two dialog modes, a web-view dialog and a fast-app-switch share dialog, numbered 0 and 1.
 */
using UnityEngine;

namespace NativeDialogModes
{
	public enum eModes
	{
		WEBVIEW_DIALOG_MODE,
		FAST_APP_SWITCH_SHARE_DIALOG
	}
}
