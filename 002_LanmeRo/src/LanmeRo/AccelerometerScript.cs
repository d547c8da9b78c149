using System.Collections.Generic;
using LanmeRo.Network;
using LightJSON;
using UnityEngine;

namespace LanmeRo
{
    namespace Misc
    {
        public class AccelerometerScript : MonoBehaviour
        {
#if UNITY_ANDROID
            public static float accelMaxRange
            {
                get {
                    if (Application.platform != RuntimePlatform.Android)
                        return 4.0f;

                    using(AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                        using(var pluginClass = new AndroidJavaObject("com.valdemex.justdance.phone.devicecaps.AccelerometerCaps"))
                        {
                            pluginClass.Call("setContext", currentActivity);
                            return pluginClass.Call<float>("getAccelerometerMaxRange");
                        }
                    }
                }
            }
#else
            public static float accelMaxRange
            {
                get { return 4.0f; }
            }
#endif

			private const float _sendingFrequency = 50;             // ms
            private float _tmpDelta = 0.0f;
            private bool _shouldStartAccelerometer = false;
			private Queue<JSON> _accelsDataList = new Queue<JSON>();
            private int _numberOfAccelsSent = 0;

            private void Update()
            {
                if (_shouldStartAccelerometer)
                {
                    foreach (var accel in Input.accelerationEvents)
                    {
                        JSON acc = new JSON(JSON.ValueType.ARRAY);
                        acc.Elements.Add((double)accel.acceleration.x);
                        acc.Elements.Add((double)accel.acceleration.y);
                        acc.Elements.Add((double)accel.acceleration.z);
                        _accelsDataList.Enqueue(acc);
                    }

					if (_tmpDelta > _sendingFrequency)
					{
						// Multiple sending of 10 events per WebSocket message  (MAX_NUMBER_OF_EVENTS = 10)
						while (_accelsDataList.Count > 0)
						{
							// build the message

						    int numberOfAcceleration;

							// ROOT
							JSON json = new JSON(JSON.ValueType.OBJECT);

							//CONTENT
							JSON jsonRoot = new JSON(JSON.ValueType.OBJECT);

							json.SetField("root", jsonRoot);
							jsonRoot.SetField("__class", "JD_PhoneScoringData");
                            jsonRoot.SetField("timeStamp", (double)_numberOfAccelsSent);

							//Accelerometer

							JSON jsonArray = new JSON(JSON.ValueType.ARRAY);
							jsonRoot.SetField("accelData", jsonArray);

							// Multiple acceleration data per WebSocket message without timestamps (iOS port design)
							for (numberOfAcceleration = 0; numberOfAcceleration < 10 && _accelsDataList.Count > 0; ++numberOfAcceleration)
							{
								jsonArray.Elements.Add(_accelsDataList.Dequeue());
                            }
                            _numberOfAccelsSent += numberOfAcceleration;

                            _tmpDelta = 0;
							WSManagerScript.Instance.Send(json);
						}
					}
					else
                    {
                        _tmpDelta += Time.deltaTime * 1000;
                    }
                }
            }

            private void StartAccelerometer()
            {
                _shouldStartAccelerometer = true;
                _numberOfAccelsSent = 0;
                _accelsDataList.Clear();
                UIManagerScript.Instance.SetTargetFramerate(true);
            }

            private void StopAccelerometer()
            {
                _shouldStartAccelerometer = false;
                UIManagerScript.Instance.SetTargetFramerate(false);
            }

            public void ConsoleDisconnected(string errorMessage, bool hadConnection)
            {
                StopAccelerometer();
            }

            private void OnEnable()
            {
                WSManagerScript.Instance.OnShouldStartAccelerometer += StartAccelerometer;
                WSManagerScript.Instance.OnShouldStopAccelerometer += StopAccelerometer;
                WSManagerScript.Instance.OnConsoleDisconnected += ConsoleDisconnected;
            }

            private void OnDisable()
            {
                WSManagerScript.Instance.OnShouldStartAccelerometer -= StartAccelerometer;
                WSManagerScript.Instance.OnShouldStopAccelerometer -= StopAccelerometer;
                WSManagerScript.Instance.OnConsoleDisconnected -= ConsoleDisconnected;
            }
        }
    }
}
