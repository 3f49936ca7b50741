using UnityEngine;

// A car of a network race: IsLocal when this side drives it; UserId is its owner's.
public class NetEntity : MonoBehaviour
{
	public string UserId;

	public bool IsLocal { get; private set; }

	public bool ConfirmOwner
	{
		set
		{
			IsLocal = value;
			if (value && null != NetworkUtils.LocalUser) { UserId = NetworkUtils.LocalUser.GetId(); }
		}
	}
}
