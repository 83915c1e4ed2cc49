/*
 * Simulates a wireless link for an app to talk to, with the same interface a real link would have.
 * Connecting loads mock data, starts the shared command interpreter and connects the mock API
 * client. Disconnecting tears those down again after a delay. Scanning reports one fixed device.
 * Writes strip a 12-byte prefix and pass the remaining bytes, read as text, to the interpreter.
 * Results reach callers through events raised on CrossBluetooth, mostly from background tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.CrossBluetooth.Shared.Classes.Constants;
using Plugin.CrossBluetooth.Shared.Classes.Models;

namespace Plugin.CrossBluetooth.MockRepository
{
	public class CrossBluetoothMock : ICrossBluetooth
	{
		/// <summary>
		/// ISO-8859-1 maps every byte value 0-255 to exactly one character, so decoding one byte at
		/// a time loses nothing.
		/// </summary>
		private System.Text.Encoding _extendedAsciiEncoding = System.Text.Encoding.GetEncoding("iso-8859-1");

		#region Singleton

		/// <summary>
		///     Instance
		/// </summary>
		private static CrossBluetoothMock _instance;

		/// <summary>
		/// Created on first read and shared afterwards.
		/// </summary>
		public static CrossBluetoothMock Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new CrossBluetoothMock();
				}
				return _instance;
			}
		}

		#endregion

		#region member

		public BluetoothConnection ConnectedDevice { get; set; }

		public List<BluetoothConnection> FoundDevices { get; set; }

		#endregion

		/// <summary>
		/// Mock data is loaded, then the interpreter is initialized, then the mock client is
		/// connected, and only then is SocketConnectionSuccess raised. All of this runs on a
		/// background task whose result is always true.
		/// </summary>
		public Task<bool> ConnectDeviceAsync(BluetoothConnection bluetoothConnection)
		{
			return Task.Run(() =>
			{
				DeviceMocks.MockDataReader.ReadMockData();
				IoTCommandInterpreter.Instance.Init();
				MockApiClientLib.MockApiClient.Instance.ConnectApiClient();
				CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.SocketConnectionSuccess, bluetoothConnection, null, String.Empty, true);
				return true;
			});
		}

		/// <summary>
		/// The returned task completes with true at once. About 500 ms later a timer thread
		/// disposes the interpreter, disconnects the mock client, raises DeviceDisconnected with a
		/// null connection and then disposes the timer.
		/// </summary>
		public Task<bool> DisconnectDeviceAsync(BluetoothConnection bluetoothConnection)
		{
			return Task.Run(() =>
			{
				var timer = new System.Timers.Timer(500);
				timer.Elapsed += (sender, args) =>
				{
					IoTCommandInterpreter.Instance.Dispose();
					MockApiClientLib.MockApiClient.Instance.DisconnectApiClient();
					bluetoothConnection = null;
					CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DeviceDisconnected, bluetoothConnection, null, String.Empty, true);
					timer.Dispose();
				};
				timer.Start();
				
				return true;
			});
		}

		public bool Enable()
		{
			CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.BluetoothEnabled, true, null, String.Empty, true);
			return true;
		}

		public Task<bool> EnableAsync()
		{
			return Task.Run(() =>
			{
				return true;
			});
		}

		public BluetoothConnection GetBluetoothConnection()
		{
			return new BluetoothConnection();
		}

		public List<BluetoothConnection> GetPairedDevices()
		{
			return new List<BluetoothConnection>();
		}

		public void Init(BluetoothConfig config)
		{
		}

		public bool IsBluetoothEnabled()
		{
			return true;
		}

		public bool ScanBluetoothDevices(int timeout)
		{
			return true;
		}

		/// <summary>
		/// The DeviceFound event, carrying one device built from fixed JSON, is raised on a task
		/// that is not awaited. The returned true task can therefore finish before or after that
		/// event.
		/// </summary>
		public Task<bool> ScanBluetoothDevicesAsync(int timeout)
		{
			Task.Run(() =>
			{
				var device = Newtonsoft.Json.JsonConvert.DeserializeObject<BluetoothConnection>("{\"DeviceID\":\"CC:78:AB:61:EB:69\",\"DeviceName\":\"E30484 BTMulti\",\"AdapterFullName\":\"E30484 BTMulti\",\"IsConnected\":false,\"IsPaired\":false,\"IsNew\":false,\"IsAvailable\":false,\"IsBonded\":false,\"FadeByValue\":0.3,\"AvaibilityTimer\":0,\"AdapterType\":1,\"IsInlineAdapter\":false,\"DeviceUuid\":null}");
				
				CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DeviceFound, device, null, String.Empty, true);
			 });

			return Task.Run(() => { return true; });
		}

		public bool StopScanningBluetoothDevices()
		{
			Task.Run(() =>
			{
				CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.ScanningStopped, true, null, String.Empty, true);
			});

			return true;
		}

		/// <summary>
		/// After a 100 ms pause, the first 12 bytes are skipped and the rest is decoded and parsed.
		/// For example, 20 written bytes leave 8 characters of JSON.
		/// </summary>
		public Task<bool> WriteDataToConnectedDevice(ApiRequest apiRequest)
		{
			return Task.Factory.StartNew(() =>
			{
				Task.Delay(100).Wait();
				var json = DecodeJson(apiRequest.DataToWrite.Skip(Constants.IoTHeaderBytesLength).ToList());
				
				IoTCommandInterpreter.Instance.ParseCommandData(json);

				return true;
			});
		}

		public Task<ApiResponse<byte[]>> WriteDataToConnectedDeviceWithoutRaisingEvent(ApiRequest apiRequest)
		{
			return Task.Run(() =>
			{
				return new ApiResponse<byte[]>();
			});
		}

		/// <summary>
		/// Null or empty input gives an empty string. So does any exception, after its message is
		/// written to the console.
		/// </summary>
		internal string DecodeJson(List<byte> responseBytes)
		{
			try
			{
				if (responseBytes != null && responseBytes.Any())
				{
					var jsonString = "";
					foreach (var responseByte in responseBytes)
					{
						jsonString += _extendedAsciiEncoding.GetString(new byte[] { responseByte });
					}

					return jsonString;
				}
			}
			catch (System.Exception exc)
			{
				System.Console.WriteLine(exc.Message);
			}
			return string.Empty;
		}
	}
}
