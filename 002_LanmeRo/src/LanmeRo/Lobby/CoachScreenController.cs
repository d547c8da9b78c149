/*
 * Builds the coach selection lobby from a setup JSON assigned through LobbySetupJsonObject.
 * Coaches are laid out in lanes, and a start button is added when the JSON describes one. While
 * enabled, it listens for coach taps to keep one coach highlighted and for WSManagerScript
 * requests to toggle the start button. Tapping start sends the JSON's start command over
 * WSManagerScript.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LightJSON;
using LanmeRo.Graphics;
using LanmeRo.Misc;
using UnityEngine.UI;
using LanmeRo.Network;

namespace LanmeRo.Lobby
{
    public class CoachScreenController : MonoBehaviour
    {
        public GameObject activityPrefab;
        public GameObject coachLanePrefab;
        public GameObject coachItemPrefab;
        public Button startButtonPrefab;

        /// <summary>
        /// Write-only; each assignment runs BuildUI with the new setup.
        /// </summary>
        public JSON LobbySetupJsonObject
        {
            set
            {
                BuildUI(value);
            }
        }

        List<CoachItemScript> _coachItemsScript;

        Button _startButton;

        JSON startCommand;

        void BuildUI(JSON lobbySetupJsonObject)
        {
            List<JSON> coaches = JSONParseHelper.GetCoaches(lobbySetupJsonObject);
            _coachItemsScript = new List<CoachItemScript>();
            // Fewer than four coaches share one lane; otherwise lanes of two are built, so five
            // coaches give lanes of 2, 2 and 1.
            if (coaches.Count < 4)
            {
                BuildUILine(coaches);
            }
            else
            {
                int MAX_ITEM_PER_LINE = 2;
                // The buffer is reused. BuildUILine consumes its entries synchronously, so
                // clearing it after each lane does not affect the items already built.
                List<JSON> coachesBuffer = new List<JSON>();
                for (int i = 0; i < coaches.Count; )
                {
                    for (int j = 0; j < MAX_ITEM_PER_LINE && i < coaches.Count; j++, i++)
                    {
                        coachesBuffer.Add(coaches[i]);
                    }
                    BuildUILine(coachesBuffer);
                    coachesBuffer.Clear();
                }
            }
            JSON startButton = JSONParseHelper.GetStartButton(lobbySetupJsonObject);
            if (startButton != null)
            {
                startCommand = JSONParseHelper.GetDefaultActionCommand(startButton);
                _startButton = Instantiate(startButtonPrefab);
                _startButton.transform.SetParent(gameObject.transform, false);
                _startButton.onClick.AddListener(() => StartButtonTapped());
                // The button is enabled when isEnabled is true or absent, and disabled only when
                // the field is present and false.
                _startButton.interactable = startButton.GetFieldAsBool("isEnabled", false) || !startButton.HasField("isEnabled");
            }
        }

        void BuildUILine(List<JSON> coachesList)
        {
            GameObject coachesContainer = Instantiate(coachLanePrefab);
            // Lanes are parented under activityPrefab's transform. Each coach item gets its JSON
            // before it is parented and is recorded for highlight tracking.
            coachesContainer.transform.SetParent(activityPrefab.transform, false);
            coachesList.ForEach(coachJsonObject =>
            {
                GameObject coachItemContainer = Instantiate(coachItemPrefab);
                CoachItemScript coachItemScript = coachItemContainer.GetComponent<CoachItemScript>();
                coachItemScript.jsonObject = coachJsonObject;
                coachItemContainer.transform.SetParent(coachesContainer.transform, false);
                _coachItemsScript.Add(coachItemScript);
            });
        }

        public void StartButtonTapped()
        {
            if (startCommand != null)
            {
                WSManagerScript.Instance.Send(startCommand);
            }
        }

        /// <summary>
        /// Callback to be fired after a coach has been selected through click/tap
        /// </summary>
        /// <param name="coachItemScript">CoachItemScript that was selected</param>
        void CoachItemTapped(CoachItemScript coachItemScript)
        {
            int index = _coachItemsScript.IndexOf(coachItemScript);
            // The tap event is static, so taps on items outside this screen also arrive here;
            // those items are not in _coachItemsScript and are ignored.
            if (index != -1)
            {
                // Unhighlights every other coach before highlighting the tapped one, then plays a
                // sound.
                _coachItemsScript.ForEach(item => { if (coachItemScript != item) { item.isHighlighted = false; } });
                coachItemScript.isHighlighted = true;
                LanmeRo.Audio.AudioManagerScript.Instance.Play(1000);
            }
        }

        /// <summary>
        /// Enable/disables the start button based on parameter
        /// </summary>
        /// <param name="enabled">Boolean to determine if this button is enabled or not</param>
        private void EnableStartButton(bool enabled)
        {
            // If the setup had no start button, _startButton is null here.
            _startButton.interactable = enabled;
        }

        void OnEnable()
        {
            // Subscriptions last from OnEnable to OnDisable, and WSManagerScript.Instance must
            // exist when this object is enabled.
            CoachItemScript.CoachItemTappedEvent += CoachItemTapped;
            WSManagerScript.Instance.OnEnableLobbyStartButton += EnableStartButton;
        }

        void OnDisable()
        {
            CoachItemScript.CoachItemTappedEvent -= CoachItemTapped;
            WSManagerScript.Instance.OnEnableLobbyStartButton -= EnableStartButton;
        }
    }
}
