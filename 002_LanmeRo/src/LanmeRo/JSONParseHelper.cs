using System;
using System.Collections.Generic;
using LanmeRo.Misc;
using LightJSON;

namespace LanmeRo
{
	/// <summary>
	/// Reads the console's UI messages (JD_PhoneUiSetupData, InputSetup_ConsoleCommandData,
	/// JD_ProfilePhoneUiData and the carousel, lobby and item setups they carry) and builds the
	/// carousel commands sent back. Commands are sent as {"root": {"__class": ..., ...}}.
	/// </summary>
	public static class JSONParseHelper
	{
		/// <summary>
		/// Index fields of a carousel position, as in the console's CarouselPosSetup.
		/// </summary>
		private static readonly string[] PositionFields = { "rowIndex", "itemIndex", "actionIndex" };

		#region UI setup messages

		/// <summary>
		/// The screen to build (JD_PhoneUiData, JD_SimplePhoneUiData...), null when the message
		/// only changes the input setup.
		/// </summary>
		public static JSON GetSetupData(JSON message)
		{
			return message.GetField("setupData");
		}

		/// <summary>
		/// The screen shown while input is disabled; an empty object, which builds no screen, when
		/// the message has none.
		/// </summary>
		public static JSON GetDisabledSetup(JSON message)
		{
			return message.GetFieldAsObject("disabledSetup");
		}

		public static bool IsPopup(JSON message)
		{
			return message.GetFieldAsBool("isPopup", false);
		}

		public static bool ShowOnScreen(JSON profileMessage)
		{
			return profileMessage.GetFieldAsBool("showOnScreen", false);
		}

		#endregion

		#region Input setup

		public static bool InputSetupEnabled(JSON setupMessage)
		{
			return setupMessage.GetFieldAsBool("isEnabled", false);
		}

		public static bool ApplyOnPopup(JSON setupMessage)
		{
			return setupMessage.GetFieldAsBool("applyOnPopup", false);
		}

		public static int GetPreselectedRow(JSON setupMessage)
		{
			return GetPreselected(setupMessage, 0);
		}

		public static int GetPreselectedItem(JSON setupMessage)
		{
			return GetPreselected(setupMessage, 1);
		}

		public static int GetPreselectedAction(JSON setupMessage)
		{
			return GetPreselected(setupMessage, 2);
		}

		/// <summary>
		/// A missing carouselPosSetup or index reads as 0.
		/// </summary>
		private static int GetPreselected(JSON setupMessage, int position)
		{
			return (int)setupMessage.GetFieldAsObject("carouselPosSetup").GetFieldAsNumber(PositionFields[position], 0);
		}

		#endregion

		#region Lobby

		public static List<JSON> GetCoaches(JSON lobbySetup)
		{
			return lobbySetup.GetFieldAsArray("coaches");
		}

		/// <summary>
		/// Null when the lobby has no start button.
		/// </summary>
		public static JSON GetStartButton(JSON lobbySetup)
		{
			return lobbySetup.GetField("startButton");
		}

		#endregion

		#region Items and actions

		public static List<ItemAction> GetActions(JSON item)
		{
			return item.GetFieldAsArray("actions").ConvertAll(action => new ItemAction(action));
		}

		/// <summary>
		/// The console writes an action's command as JSON text, which is parsed here; a command
		/// already parsed (see FillActionsCommand) is returned as it is. Null without a command.
		/// </summary>
		public static JSON GetActionCommand(JSON action)
		{
			JSON command = action.GetField("command");
			return (command != null && command.IsString) ? JSON.Parse(command.StringValue) : command;
		}

		/// <summary>
		/// The command of the item's first action, null when it has none.
		/// </summary>
		public static JSON GetDefaultActionCommand(JSON item)
		{
			List<JSON> actions = item.GetFieldAsArray("actions");
			return (actions.Count > 0) ? GetActionCommand(actions[0]) : null;
		}

		#endregion

		#region Carousel

		/// <summary>
		/// The actions line is shown when at least one action of the carousel has a title to show.
		/// </summary>
		public static bool HasVisibleActions(JSON carousel)
		{
			foreach (JSON row in carousel.GetFieldAsArray("rows"))
			{
				foreach (JSON item in row.GetFieldAsArray("items"))
				{
					foreach (JSON action in item.GetFieldAsArray("actions"))
					{
						if (StringProcessor.removeMarkers(action.GetFieldAsString("title", string.Empty)) != string.Empty)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Writes rowIndex, itemIndex and actionIndex into the root of each action's command, so
		/// the command tells the console which action of which item it is. The command is stored
		/// back parsed.
		/// </summary>
		public static void FillActionsCommand(JSON item, int rowIndex, int itemIndex)
		{
			List<JSON> actions = item.GetFieldAsArray("actions");
			for (int i = 0; i < actions.Count; i++)
			{
				JSON command = GetActionCommand(actions[i]);
				SetPosition(command.GetField("root"), rowIndex, itemIndex, i);
				actions[i].SetField("command", command);
			}
		}

		public static JSON GetChangeRowCommand(int rowIndex)
		{
			return Command("ChangeRow_PhoneCommandData", rowIndex);
		}

		public static JSON GetChangeItemCommand(int rowIndex, int itemIndex)
		{
			return Command("ChangeItem_PhoneCommandData", rowIndex, itemIndex);
		}

		/// <summary>
		/// The focus form of a filled action command: the same position, under the change-action
		/// class.
		/// </summary>
		public static JSON GetChangeActionCommand(JSON actionCommand)
		{
			JSON root = actionCommand.GetField("root");
			return Command("ChangeAction_PhoneCommandData", Array.ConvertAll(PositionFields, field => (int)root.GetFieldAsNumber(field, 0)));
		}

		private static JSON Command(string commandClass, params int[] position)
		{
			JSON root = new JSON(JSON.ValueType.OBJECT);
			root.SetField("__class", commandClass);
			SetPosition(root, position);

			JSON command = new JSON(JSON.ValueType.OBJECT);
			command.SetField("root", root);
			return command;
		}

		private static void SetPosition(JSON root, params int[] position)
		{
			for (int i = 0; i < position.Length; i++)
			{
				root.SetField(PositionFields[i], position[i]);
			}
		}

		#endregion
	}
}
