using UnityEngine.UI;

/// <summary>
/// The name prompt (UIPrefabs/NameChange): OK keeps the name typed and closes; an empty name is
/// not taken.
/// </summary>
public class NameChangeDialog : BaseDialog
{
	public InputField NameInput;

	public void OnOkPressed()
	{
		string name = NameInput.text.Trim();
		if (name.Length == 0)
		{
			return;
		}
		var profile = App.Instance.Profile;
		profile.SetNameAndProfileImage(name, profile.ProfileImage);
		Close();
	}
}
