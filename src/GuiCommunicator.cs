/*
 * Defines the message types passed to a ReceiveMessageHandler together with a MonoBehaviour, plus
 * the reading-speed modes. OptionMessage holds player options: it loads the back-board opacity and
 * vibration switch from PlayerPrefs when constructed, writes them back on Save and moves between
 * manual, auto, skip and back modes. EnumParse maps a string onto an enum member by name.
 */
using UnityEngine;
using System;

public class GuiCommunicator
{
	public delegate void ReceiveMessageHandler(MonoBehaviour o, IMessage m);
	public enum Speed{ManualLow, ManualNormal, ManualHigh, AutoLow, AutoNormal, AutoHigh, Skip, AutoBack};

	public interface IMessage
	{

	}

	public class OptionMessage : IMessage
	{
		const string BACK_BOARD_COLOR_KEY = "back_board_color";
		const string ENABLE_VIBRATE_KEY =	"enable_vibrate";

		public Color BackBoardColor;
		public bool EnableVibrate;
		public Speed CurrentSpeed;

		public OptionMessage()
		{
			// Only the alpha is stored, so the colour is always black with the saved opacity,
			// fully transparent by default; vibration defaults to on.
			BackBoardColor = new Color(0, 0, 0, PlayerPrefs.GetFloat(BACK_BOARD_COLOR_KEY, 0f));
			EnableVibrate = (PlayerPrefs.GetInt(ENABLE_VIBRATE_KEY, 1) > 0);
		}

		/// <summary>
		/// CurrentSpeed is not saved, so a new OptionMessage starts at ManualLow, the enum's first
		/// value.
		/// </summary>
		public void Save()
		{
			PlayerPrefs.SetFloat(BACK_BOARD_COLOR_KEY, BackBoardColor.a);
			PlayerPrefs.SetInt(ENABLE_VIBRATE_KEY, EnableVibrate ? 1 : 0);

			PlayerPrefs.Save();
		}

		public float CurrentSpeedValue
		{
			get{
				switch(CurrentSpeed){
				case Speed.Skip:
				case Speed.AutoBack: 
					return 100f;
				default:
					return 25f;
				}
			}
		}

		public float CurrentWaitValue{
			get{
				switch(CurrentSpeed){
				case Speed.AutoLow: return 200f;
				case Speed.AutoNormal: return 100f;
				case Speed.AutoHigh: return 25f;
				case Speed.Skip: return 10f;
				case Speed.AutoBack: return 200f;
				default: return 1f;
				}
			}
		}

		public bool IsSkip()
		{
			return CurrentSpeed == Speed.Skip;
		}
		
		public bool IsAutoForward()
		{
			return CurrentSpeed == Speed.AutoLow || 
				CurrentSpeed == Speed.AutoNormal ||
					CurrentSpeed == Speed.AutoHigh;
		}

		public bool IsAutoBackward()
		{
			return CurrentSpeed == Speed.AutoBack;
		}

		public void ChangeManual2Auto()
		{
			if(CurrentSpeed == Speed.ManualLow){
				CurrentSpeed = Speed.AutoLow;
			}else
			if(CurrentSpeed == Speed.ManualNormal){
				CurrentSpeed = Speed.AutoNormal;
			}else
			if(CurrentSpeed == Speed.ManualHigh){
				CurrentSpeed = Speed.AutoHigh;
			}
		}

		public void ChangeAuto2Manual()
		{
			if(CurrentSpeed == Speed.AutoLow){
				CurrentSpeed = Speed.ManualLow;
			}else
			if(CurrentSpeed == Speed.AutoNormal){
				CurrentSpeed = Speed.ManualNormal;
			}else
			if(CurrentSpeed == Speed.AutoHigh){
				CurrentSpeed = Speed.ManualHigh;
			}else
			if(CurrentSpeed == Speed.Skip || CurrentSpeed == Speed.AutoBack){
				// Skip and AutoBack return to ManualLow rather than to the manual speed used
				// before them.
				CurrentSpeed = Speed.ManualLow;
			}

		}

		public void ChangeNextAuto()
		{
			// Cycles Low, Normal, High and back to Low; manual, skip and back modes are left
			// unchanged.
			if(CurrentSpeed == Speed.AutoLow){
				CurrentSpeed = Speed.AutoNormal;
			}else
			if(CurrentSpeed == Speed.AutoNormal){
				CurrentSpeed = Speed.AutoHigh;
			}else
			if(CurrentSpeed == Speed.AutoHigh){
				CurrentSpeed = Speed.AutoLow;
			}
		}

		public void Change2Back()
		{
			CurrentSpeed = Speed.AutoBack;
		}

		public OptionMessage Clone()
		{
			// A shallow copy; every field is a value type, so the copy can be changed without
			// touching the original.
			return (OptionMessage)MemberwiseClone();
		}
	}

	public class SelectMessage : IMessage
	{
		public int SelectedIndex;

	}

	public class ErrorMessage : IMessage
	{
		public bool IsFinishing;
	}

	
	public class MenuMessage : IMessage
	{
		public bool IsShown;
	}
	
	public enum FinishDestination
	{
		DEFAULT, HOME, SELECT, STORY_SELECT, EXTRA_SELECT
	}
	
	public class FinishMessage : IMessage
	{
		public FinishDestination Destination;
	}

	public static T EnumParse<T>(string key)
	{
		// Matching ignores case, so "home" gives FinishDestination.HOME; no match returns
		// default(T), which for these enums is their first member.
		foreach(T value in Enum.GetValues(typeof(T))){
			if(string.Compare(key, value.ToString(), true) == 0){
				return value;	
			}
		}
		return default(T);
	}
}
