/*
 * Manages a single Bluetooth RFCOMM serial link on Android: it enables the adapter, scans for and
 * lists paired devices, connects with retries and a one-minute timeout, and then writes request
 * bytes and reads length-prefixed replies. A connection attempt runs on its own thread and fills
 * the shared socket and stream fields, which every later read and write depends on. A connection
 * must therefore come first. Single-adapter replies are read on demand by ReadFromDevice, which
 * polls the stream until a complete frame arrives. Multi-adapter devices get a background reader
 * thread that raises a DataReceived event for each frame. Outcomes are reported through
 * CrossBluetooth events rather than return values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth;
using System.IO;
using Java.IO;
using Android;
using Android.Content.PM;
using System.Threading.Tasks;
using System.Threading;
using static Plugin.CrossBluetooth.CrossBluetooth;
using Android.Content;
using Plugin.CrossLogger;
using Plugin.CrossBluetooth.Shared;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Plugin.CrossBluetooth.Shared.Classes;
using Plugin.CrossBluetooth.Shared.Classes.Constants;

namespace Plugin.CrossBluetooth.Android
{
    using CrossLogger = Plugin.CrossLogger.CrossLogger;

    internal class BluetoothManager
    {
        /// <summary>
        /// Taken from the socket once it connects. They are shared by the reader thread, both read
        /// methods and WriteToDevice, and set back to null by CloseActiveSocket.
        /// </summary>
        private Stream inputStream;
        private Stream outputStream;
        /// <summary>
        /// Set by the timer callback on another thread and checked before each connect retry, so a
        /// 60-second timeout stops further attempts.
        /// </summary>
        private bool IsSocketTimedOut = false;
        private int connectTimeoutGeneration;
        private BluetoothSocket socket;
        private static BluetoothManager instance;
        private BluetoothAdapter bluetoothAdapter;
        /// <summary>
        /// Must be assigned before connecting or listing devices; it supplies the SPP service UUID
        /// and the device name prefixes.
        /// </summary>
        internal static BluetoothConfig BluetoothConfig;
        /// <summary>
        /// Both read methods give up once this many seconds have passed without a complete frame.
        /// </summary>
        private const int receivingDataTimeoutInSeconds = 10;
        /// <summary>
        /// Describes the last successfully connected device, is replaced on every connect, and is
        /// the payload of the connect and disconnect events.
        /// </summary>
        internal static BluetoothConnection BluetoothConnection;
        public static bool IsBluetoothDeviceConnected;
        private Thread thread;
        private object lockObject = new object();
        public BluetoothManager()
        {
        }
        #region Single-Adapter Methods
        #region ADAPTER rela 
        /// <summary>
        /// Returns true at once if the adapter is already on, and only then skips the
        /// BluetoothEnabled event. Enable only starts turning the radio on, so a true result means
        /// the request was accepted.
        /// </summary>
        internal bool EnableBluetooth()
        {
            try
            {
                bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                if (bluetoothAdapter.IsEnabled)
                {
                    return true;
                }
                var result = bluetoothAdapter.Enable();
                if (result)
                {
                    RaiseBluetoothEvent(BluetoothEvent.BluetoothEnabled, true);
                }

                return result;

            }
            catch (NullReferenceException e)
            {
                CrossLogger.Current.Log(e);
                return false;
            }
        }
        /// <summary>
        /// Fetches the default adapter on first use, so this can be called before EnableBluetooth;
        /// returns false when the device has no adapter.
        /// </summary>
        internal bool IsBluetoothEnabled()
        {
            if (bluetoothAdapter == null)
            {
                bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            }
            if (bluetoothAdapter != null)
            {
                return bluetoothAdapter?.IsEnabled == true;
            }
            else
                return false;
        }
        /// <summary>
        /// Runs the connect on a new thread and joins it, so the caller blocks until all retries
        /// finish, up to about a minute. The true result only means the thread ended; success or
        /// failure arrives as SocketConnectionSuccess or SocketConnectionFailed events.
        /// </summary>
        internal bool ConnectDevice(string deviceid)
        {
            try
            {
                var mThread = new System.Threading.Thread(new ThreadStart(() =>
                {
                    try
                    {
                    CrossLogger.Current.Debug("Connecting device", deviceid);
                    BluetoothDevice device = bluetoothAdapter.GetRemoteDevice(deviceid);
                   
                    // Any previous connection is torn down first, including the reader thread and
                    // streams, and a DeviceDisconnected event is raised even if nothing was open.
                    CloseActiveSocket(true);
                    CreateBluetoothSocket(device);
                    }
                    catch (Exception ex)
                    {
                        CrossLogger.Current.Log(ex);
                        TasksAfterSocketConnectionFailed();
                    }
                }));
                mThread.Start();
                mThread.Join();
                return true;
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
                return false;
            }

        }
        /// <summary>
        /// Called by the timer 60 seconds after a connect starts. It acts only if a socket exists
        /// and no connection was made: it closes the socket, refreshes the adapter reference and
        /// sets the flag that ends the retry loop. It always returns false.
        /// </summary>
        private bool SocketTimedout()
        {
            try
            {
                if (socket != null && !IsBluetoothDeviceConnected)
                {
                    CrossLogger.Current.Debug("Socket TimedOut closing and disposing resources");
                    CloseActiveSocket(true);
                    bluetoothAdapter.Dispose();                    
                    bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

                    IsSocketTimedOut = true;
                }
            }
            catch (Exception e)
            {
                CrossLogger.Current.Error("IN TIMEDOUT EXCEPTION", e.Message);
            }
            return false;
        }
        /// <summary>
        /// Builds an SPP socket for the device, cancels any running scan, arms the timeout and
        /// tries to connect up to three times. If socket creation throws, the failure event is
        /// raised and socket is null, so the retry block is skipped.
        /// </summary>
        private void CreateBluetoothSocket(BluetoothDevice deviceToConnect)
        {
            try
            {
                socket = deviceToConnect.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(BluetoothConfig.SPP_ProfileUUID));
            }
            catch (Exception ex)
            {
                CrossLogger.Current.Log(ex);
                CrossLogger.Current.Log(LogLevel.Warning, "CrossBluetooth :: BluetoothManager :: Socket Creation Failed ::");
                TasksAfterSocketConnectionFailed();
            }

            // An ongoing discovery slows down or disrupts an RFCOMM connect, so it is cancelled
            // before connecting.
            if (bluetoothAdapter.IsDiscovering)
            {
                CrossLogger.Current.Log(LogLevel.Error, "CrossBluetooth :: BluetoothManager :: Stopping scanning of bluetooth devices ...... ");
                var isScanStopped = StopScanningBluetoothDevices();

                CrossLogger.Current.Log(LogLevel.Error, $"CrossBluetooth :: BluetoothManager :: Result of cancelling discovery : {isScanStopped}");
            }

            // The flag is reset before the timer is armed, so a timeout left over from an earlier
            // attempt cannot stop this one.
            IsSocketTimedOut = false;
            CheckTimeout();

            if (socket != null && !socket.IsConnected)
            {
                CrossLogger.Current.Debug("Creating RF socket");

                // Attempts 1 and 2 remove the bond, wait 1.4 s and build a fresh socket before
                // retrying. A failure on attempt 3 raises SocketConnectionFailed and nulls the
                // socket. A success breaks out of the loop at once.
                for (int i = 1; i <= Constants.Android.MaxSocketConnectionRetries; i++)
                {
                    if (IsSocketTimedOut)
                        break;
                    try
                    {
                        socket.Connect();
                        TasksAfterSocketConnection(deviceToConnect);
                    }
                    catch (Exception ex)
                    {
                        if (i == Constants.Android.MaxSocketConnectionRetries)
                        {
                            TasksAfterSocketConnectionFailed();
                        }
                        else
                        {
                            try
                            {
                                // removeBond is a hidden Java method of BluetoothDevice, so it is
                                // called through reflection. If this throws, the loop retries with
                                // the old socket.
                                deviceToConnect.Class.GetMethod("removeBond", null).Invoke(deviceToConnect, null);
                                CrossLogger.Current.Trace("Device bond removed");
                                Task.Delay(1400).Wait();
                                bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                                socket = deviceToConnect.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(BluetoothConfig.SPP_ProfileUUID));
                            }
                            catch (Exception)
                            {
                                CrossLogger.Current.Trace("Device bond removal or socket connection refresh failed", ex.Message);
                            }


                        }
                        CrossLogger.Current.Trace($"Retry Failed {i}", ex.Message, ex.StackTrace, ex.InnerException?.Message, ex.InnerException?.StackTrace);
                        continue;
                    }
                    break;
                }
                // Streams are taken only when a socket survived the loop. A timeout or a third
                // failure leaves socket null, so the streams stay null.
                if (socket != null)
                {
                    inputStream = socket.InputStream;
                    outputStream = socket.OutputStream;
                }
            }

        }
        /// <summary>
        /// A one-shot timer: the callback stops and disposes it after the first tick. It runs on a
        /// thread-pool thread 60 s after arming. A connection made before then means SocketTimedout
        /// finds IsBluetoothDeviceConnected true and does nothing.
        /// </summary>
        private void CheckTimeout()
        {
            int generation = Interlocked.Increment(ref connectTimeoutGeneration);
            System.Timers.Timer timeoutTimer = new System.Timers.Timer();
            timeoutTimer.Start();
            timeoutTimer.Interval = 60 * 1000;
            timeoutTimer.Enabled = true;

            // Hook up the Elapsed event for the timer. 
            timeoutTimer.Elapsed += (sender, e) =>
            {
                timeoutTimer.Stop();
                if (generation == Volatile.Read(ref connectTimeoutGeneration))
                    SocketTimedout();
                timeoutTimer.Dispose();

            };
            timeoutTimer.Start();
        }
        /// <summary>
        /// Stops the reader thread before closing the streams, so it is not left reading a closed
        /// stream. Streams are closed before the socket. Returns true once everything is closed and
        /// the fields are null; on any exception it logs and returns false.
        /// </summary>
        public bool CloseActiveSocket(bool raiseEvent = true)
        {
            CrossLogger.Current.Log(LogLevel.Error, "CrossBluetooth :: BluetoothManager :: Closing Active Socket");
            try
            {
                StopPollingThread();
                if (inputStream != null) 
                { 
                    inputStream.Close();
                }
                if (outputStream != null) 
                { 
                    outputStream.Close();
                }


                if (socket != null)
                {
                    socket.Close();                    
                }


                inputStream = null;

                outputStream = null;

                socket = null;
                IsBluetoothDeviceConnected = false;


                if (raiseEvent)
                {
                    // Passes the last BluetoothConnection, which may be null if no device has
                    // connected yet.
                    RaiseBluetoothEvent(BluetoothEvent.DeviceDisconnected, BluetoothConnection);
                }
                return true;
            }
            catch (ObjectDisposedException e)
            {
                CrossLogger.Current.Log(e);
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
            }
            finally
            {
                CrossLogger.Current.Log(LogLevel.Error, "CrossBluetooth :: BluetoothManager :: Closing Active Socket finished");
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Records the connected device and announces it. For multi-adapter devices the reader
        /// thread is started first, and SocketConnectionSuccess is raised only after that start
        /// call returns.
        /// </summary>
        private void TasksAfterSocketConnection(BluetoothDevice connection)
        {
            IsBluetoothDeviceConnected = true;
            BluetoothConnection = new BluetoothConnection
            {
                DeviceID = connection.Address,
                DeviceName = connection.Name.ToString(),
                AdapterFullName = connection.Name
            } ;
            // A name that starts with the inline prefix, compared case-insensitively, is marked
            // Inline; every other name is marked Multi.
            BluetoothConnection.AdapterType =  BluetoothConnection.AdapterFullName.ToLower().StartsWith(BluetoothConfig.InlinePlugPrefix.ToLower()) ? PlugType.Inline: PlugType.Multi;
            if (BluetoothConnection.IsMultiAdapter())
            {
                Task.Factory.StartNew(() => StartThreadPollingInputStream(), TaskCreationOptions.AttachedToParent)
                    .ContinueWith(res => RaiseBluetoothEvent(BluetoothEvent.SocketConnectionSuccess, BluetoothConnection));
                return;
            }
            // The event is raised on the thread pool, so ConnectDevice's Join does not also wait
            // for the event handlers.
            Task.Run(() => RaiseBluetoothEvent(BluetoothEvent.SocketConnectionSuccess, BluetoothConnection));


        }
        /// <summary>
        /// Nulls the socket, so the stream assignment after the retry loop is skipped and later
        /// reads find no streams.
        /// </summary>
        private void TasksAfterSocketConnectionFailed()
        {
            socket = null;
            IsBluetoothDeviceConnected = false;
            RaiseBluetoothEvent(BluetoothEvent.SocketConnectionFailed, false);
        }
        #endregion

        #region MULTI_ADAPTER methods
        /// <summary>
        /// Created on first access and shared from then on.
        /// </summary>
        public static BluetoothManager Instance
        {
            get
            {
                return instance ?? (instance = new BluetoothManager());
            }
        }
        private void InitializeBluetoothReceivingThread()
        {
            System.Console.WriteLine("CrossBluetooth :: Initializing Blueooth Receiving thread");
            thread = new Thread(new ParameterizedThreadStart(ListenAndReadFromInputStream));
            thread.IsBackground = true;
            thread.Priority = System.Threading.ThreadPriority.Highest;
            thread.Name = "Bluetooth Receiving Thread";
            CancellationTokenSource = new CancellationTokenSource();
            System.Console.WriteLine("CrossBluetooth :: Initializing Blueooth Receiving thread Finished");
        }
        public CancellationTokenSource CancellationTokenSource { get; set; }

        

        /// <summary>
        /// A Thread can be started only once. StopPollingThread nulls the field, so the next start
        /// here builds a fresh thread and token. Starting a thread that is already running throws,
        /// and the error is only logged.
        /// </summary>
        public void StartThreadPollingInputStream()
        {
            try
            {
                CrossLogger.Current.Log(LogLevel.Debug, "CrossBluetooth :: Start for ThreadPollingInputStream ");
                if (thread == null)
                {
                    InitializeBluetoothReceiverThread();
                }
                thread.Start(CancellationTokenSource.Token);
                CrossLogger.Current.Log(LogLevel.Debug, "CrossBluetooth :: End for ThreadPollingInputStream");
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
            }
        }

        private void InitializeBluetoothReceiverThread()
        {
            CrossLogger.Current.Log(LogLevel.Debug, $"CrossBluetooth :: Initializing Blueooth Receiving thread");
            thread = new Thread(new ParameterizedThreadStart(ListenAndReadFromInputStream));
            thread.IsBackground = true;
            thread.Priority = System.Threading.ThreadPriority.Highest;
            thread.Name = "Bluetooth Receiving Thread";
            CancellationTokenSource = new CancellationTokenSource();
            CrossLogger.Current.Log(LogLevel.Debug, $"CrossBluetooth :: Initializing Blueooth Receiving thread Finished");
        }
        
        /// <summary>
        /// Cancelling the token lets the loop exit at its next check; a thread blocked in Read ends
        /// when CloseActiveSocket then closes the stream. Clearing the field lets a later start
        /// build a new thread.
        /// </summary>
        private void StopPollingThread()
        {
            CrossLogger.Current.Log(LogLevel.Debug, $"CrossBluetooth :: Start StopPollingThread");
            CancellationTokenSource?.Cancel();
            thread = null;
            CrossLogger.Current.Log(LogLevel.Debug, $"CrossBluetooth :: End StopPollingThread");
        }

        /// <summary>
        /// Reads frames for multi-adapter devices until cancelled. Each frame begins with a 12-byte
        /// header whose bytes 4 to 11 are eight ASCII hex digits giving a length ACC. The body is
        /// then read in chunks until ACC bytes have been consumed, and the collected body is raised
        /// as DataReceived.
        /// </summary>
        private void ListenAndReadFromInputStream(object cancellationToken)
        {
            CrossLogger.Current.Log(LogLevel.Debug, $"CrossBluetooth :: Start ListenAndReadFromInputStream");
            // A null argument leaves the default token, which is never cancelled, so only closing
            // the stream can end the thread.
            CancellationToken token = default(CancellationToken);
            if (cancellationToken != null)
            {
                token = (CancellationToken)cancellationToken;
            }
            List<byte> acumulator = new List<byte>();

            uint ACC = 0;

            int tRead = 0;

            // Waits one second before reading, so the first poll starts after the connection
            // settles.
            System.Threading.Thread.Sleep(1000);
            {
            
                try
                {
                    byte[] headerByte = new byte[8];
                    bool headerByteSet = false;
                    CrossLogger.Current.Log(LogLevel.Debug, "Cross Bluetooth", ": Starting loop");
                    // The loop does not block while no data is available; it checks
                    // IsDataAvailable again right away.
                    while (!token.IsCancellationRequested)
                    {
                        if(System.IO.AndroidExtensions.IsDataAvailable(inputStream))
                        {
                            var buffer = new byte[Constants.Android.MaxBluetoothReceiveBufferSize];
                                                        
                            if (token.IsCancellationRequested) { return; }

                            // Reads at most 12 bytes, the header. A shorter read is counted but
                            // its bytes are dropped and no length is parsed.
                            var txtsize = inputStream.Read(buffer, 0, Constants.IoTHeaderBytesLength);
                            tRead += txtsize;

                            if (txtsize >= Constants.IoTHeaderBytesLength)
                            {
                                if (!headerByteSet)
                                {
                                    Array.Copy(buffer, 4, headerByte, 0, 8);


                                    StringBuilder sShortBufferLocal = new StringBuilder();

                                    foreach (byte b in headerByte)
                                    {
                                        sShortBufferLocal.Append((char)b);
                                    }

                                    // Example: header bytes 4 to 11 spelling "0000001A" give ACC =
                                    // 26. A string that is not valid hex makes TryParse set ACC to
                                    // 0, so no body is read and nothing is raised.
                                    uint.TryParse(sShortBufferLocal.ToString(), System.Globalization.NumberStyles.HexNumber, null, out ACC);
                                }
                                headerByteSet = true;
                            }

                            uint available_data = ACC;

                            while (available_data > 0)
                            {
                                if (available_data < 0)
                                {
                                    break; 

                                }
                                // Each chunk is capped at 5000 bytes. Read can return fewer bytes
                                // than asked for, so only tmpRead bytes are counted and kept.
                                var bufferRest = new byte[Math.Min(available_data, (uint)buffer.Length)];


                                if (token.IsCancellationRequested) { return; };

                                var tmpRead = inputStream.Read(bufferRest, 0, bufferRest.Length);

                                available_data -= (uint)tmpRead;

                                acumulator.AddRange(bufferRest.ToList().Take(tmpRead));
                            }
                        }

                        // With ACC = 26 the frame is raised once at least 14 bytes are held. ACC
                        // and the header flag are then reset, so the next 12 bytes are treated as
                        // a new header.
                        if (ACC != 0 && acumulator.Count + Constants.IoTHeaderBytesLength >= ACC)
                        {
                            byte[] result = acumulator.ToArray();

                            CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DataReceived, result);

                            acumulator?.Clear();


                            ACC = 0;
                            headerByteSet = false;
                        }

                    }
                }
                catch (Exception e)
                {
                    CrossLogger.Current.Log(e);
                }
            }
        }

        /// <summary>
        /// Polls for one reply for up to 10 s. The first read of at least 5 bytes supplies a 5-byte
        /// header holding the length. Bytes from every read, including the header, go into one
        /// accumulator until the expected count is met exactly.
        /// </summary>
        public ApiResponse<byte[]> ReadFromDevice(ApiRequest apiRequest, bool raiseEvent = true)
        {
            CrossLogger.Current.Log(LogLevel.Error, "READ_BYTES", inputStream.IsDataAvailable().ToString());
            var acumulator = new List<byte>();

            uint acc = 0;

            int tRead = 0;

           var response= new ApiResponse<byte[]>();
            try
            {
                byte[] header = new byte[Constants.HeaderBytesLengthForInlinePlug];
                bool headerSet = false;
                var startedDateTime = DateTime.Now;
                // A timeout breaks out without data, and the response is still marked successful
                // with an empty Data array.
                while (true)
                {
                    if ((DateTime.Now - startedDateTime).TotalSeconds > receivingDataTimeoutInSeconds)
                    {
                        break;
                    }
                    if (inputStream.IsDataAvailable())
                    {
                        byte[] buffer = new byte[Constants.Android.MaxBluetoothReceiveBufferSize];

                        int txtsize = inputStream.Read(buffer, 0, buffer.Length);
                        tRead += txtsize;
                        // A first read of fewer than 5 bytes is still appended but not parsed.
                        if (txtsize >= Constants.HeaderBytesLengthForInlinePlug)
                        {
                            if (!headerSet)
                            {
                                // read header
                                Array.Copy(buffer, header, Constants.HeaderBytesLengthForInlinePlug);
                                StringBuilder sShortBufferLocal = new StringBuilder();

                                foreach (byte b in header)
                                {
                                    sShortBufferLocal.Append((char)b);
                                }

                                string responseString = sShortBufferLocal.ToString();

                               // Usual commands: big-endian 32-bit length from header bytes 0 to
                               // 3, e.g. 00 00 00 0A gives 10. GetStoredData: 16-bit length from
                               // bytes 2 and 3 only, e.g. 01 00 gives 256.
                               if (apiRequest.Commandid.ToLower() != "GetStoredData".ToLower())
                                    acc = (Convert.ToUInt32(responseString[0]) << 24) + (Convert.ToUInt32(responseString[1]) << 16) + (Convert.ToUInt32(responseString[2]) << 8) + Convert.ToUInt32(responseString[3]);
                               else
                                    acc = (Convert.ToUInt32(responseString[2]) << 8) + Convert.ToUInt32(responseString[3]);
                            }
                            headerSet = true;
                        }

                        
                        acumulator.AddRange(buffer.ToList().Take(txtsize));
 
                    }
                    if (acc != 0 )
                    {
                        if(apiRequest.Commandid.ToLower() != "GetStoredData".ToLower())
                        {
                            // The count must equal acc exactly; if a read carries extra bytes, the
                            // count passes acc and the loop waits until the timeout. With acc =
                            // 10, Data is the 5 bytes after the header.
                            if (acumulator.Count != acc)
                            {
                                continue;
                            }
                            response.Data = acumulator.Skip(Constants.HeaderBytesLengthForInlinePlug).ToArray();
                            break;
                        }
                        else
                        {
                            // For GetStoredData the length excludes 6 bytes, so with acc = 256 the
                            // frame is done at 262 bytes. Data then keeps the header as well.
                            if(acumulator.Count == acc + 6)
                            {
                                response.Data = acumulator.ToArray();
                                break;
                            }
                        }
                    }

                }
                if(response.Data==null)
                {
                    response.Data = new byte[] { };
                }
                response.ErrorMessage = string.Empty;
                response.IsSuccess = true;
                response.CommandId = apiRequest.Commandid;
                // With raiseEvent the response goes only to DataReceived subscribers and the
                // caller gets null. Without it the caller gets the response.
                if (raiseEvent)
                {
                    RaiseBluetoothEvent(BluetoothEvent.DataReceived, response);
                    return null; 
                }
                else
                {
                    return response;
                }
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
                response.Data = new byte[] { };
                response.IsSuccess = false;
                if (raiseEvent)
                {
                    RaiseBluetoothEvent(BluetoothEvent.DataReceived, response, e, e.Message, isSuccess: false);
                    return null;
                }
                else
                    return response;
            }
        }
        /// <summary>
        /// Works like ReadFromDevice but for 12-byte headers whose bytes 4 to 11 are eight ASCII
        /// hex digits giving the payload length. Timeout, event and null-return rules are the same.
        /// </summary>
        public ApiResponse<byte[]> ReadFromDeviceForMultiAdapter(ApiRequest apiRequest, bool raiseEvent = true)
        {
            CrossLogger.Current.Log(LogLevel.Error, "READ_BYTES", inputStream.IsDataAvailable().ToString());
            var acumulator = new List<byte>();

            int acc = 0;

            int tRead = 0;

            var response = new ApiResponse<byte[]>();

            Int32 headerLength= Constants.IoTHeaderBytesLength;
            try
            {
                byte[] header = new byte[headerLength-4];
                bool headerSet = false;
                var startedDateTime = DateTime.Now;
                while (true)
                {
                    if ((DateTime.Now - startedDateTime).TotalSeconds > receivingDataTimeoutInSeconds)
                    {
                        break;
                    }
                    if (inputStream.IsDataAvailable())
                    {
                        byte[] buffer = new byte[Constants.Android.MaxBluetoothReceiveBufferSize];

                        int txtsize = inputStream.Read(buffer, 0, buffer.Length);
                        tRead += txtsize;
                        // Parsing needs a read of at least 12 bytes; a shorter first read is
                        // appended but not parsed.
                        if (txtsize >= headerLength)
                        {
                            if (!headerSet)
                            {
                                // read header
                                Array.Copy(buffer, 4, header, 0, 8);
                                StringBuilder sShortBufferLocal = new StringBuilder();

                                foreach (byte b in header)
                                {
                                    sShortBufferLocal.Append((char)b);
                                }

                                // Example: "00000010" gives acc = 16. A usual reply is complete at
                                // exactly 28 bytes and Data is the 16 bytes after the header. A
                                // non-hex header leaves acc at 0, so the loop runs until the
                                // timeout.
                                int.TryParse(sShortBufferLocal.ToString(), System.Globalization.NumberStyles.HexNumber, null, out acc);
                            }
                            headerSet = true;
                        }


                        acumulator.AddRange(buffer.ToList().Take(txtsize));

                    }
                    if (acc != 0)
                    {
                        if (apiRequest.Commandid != "GetStoredData")
                        {
                            if (acumulator.Count - headerLength != acc)
                            {
                                continue;
                            }
                            response.Data = acumulator.Skip(headerLength).ToArray();
                            break;
                        }
                        else
                        {
                            // For GetStoredData the whole frame, header included, becomes Data
                            // once the count equals acc + 12.
                            if (acumulator.Count == acc + headerLength)
                            {
                                response.Data = acumulator.ToArray();
                                break;
                            }
                        }
                    }
                }
                if (response.Data == null)
                {
                    response.Data = new byte[] { };
                }
                response.ErrorMessage = string.Empty;
                response.IsSuccess = true;
                response.CommandId = apiRequest.Commandid;
                if (raiseEvent)
                {
                    RaiseBluetoothEvent(BluetoothEvent.DataReceived, response);
                    return null;
                }
                else
                {
                    return response;
                }
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
                response.Data = new byte[] { };
                response.IsSuccess = false;
                if (raiseEvent)
                {
                    RaiseBluetoothEvent(BluetoothEvent.DataReceived, response, e, e.Message, isSuccess: false);
                    return null;
                }
                else
                    return response;
            }
        }

        /// <summary>
        /// Waits up to the given timeout for the adapter to be enabled, then starts discovery, or stops a discovery already running
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> ScanBluetoothDevices(int timeout)
        {
            // The timeout is in seconds. Once it passes, the call goes ahead even if the adapter
            // is still off. If no adapter was fetched earlier, the null reference is caught and
            // false is returned.
            try
            {
                var scanningInitiatedDateTime = DateTime.Now;
                while (!bluetoothAdapter.IsEnabled)
                {
                    if ((DateTime.Now - scanningInitiatedDateTime).TotalSeconds > timeout)
                        break;

                    await Task.Delay(1000);
                }
                // Each call toggles the scan: a running discovery is cancelled and the cancel
                // result returned; otherwise discovery is started.
                return bluetoothAdapter.IsDiscovering ? this.StopScanningBluetoothDevices().Value : bluetoothAdapter.StartDiscovery();

            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
                return false;
            }
        }
        /// <summary>
        /// Returns null when no adapter has been fetched yet, and otherwise the result of the
        /// cancel call.
        /// </summary>
        public bool? StopScanningBluetoothDevices()
        {
            return bluetoothAdapter?.CancelDiscovery();
        }
        /// <summary>
        /// Lists only bonded devices, not scan results. A device is kept when its non-blank name
        /// starts with one of the configured prefixes, compared case-insensitively; e.g. prefix
        /// "ABC" matches "abc-12". An empty prefix list returns nothing.
        /// </summary>
        public List<BluetoothConnection> GetPairedDeviceList()
        {
            List<BluetoothConnection> pList = new List<BluetoothConnection>();
            var pairedDeviceList = new List<BluetoothDevice>(bluetoothAdapter.BondedDevices);


            if (pairedDeviceList.Count > 0)
            {
                foreach (BluetoothDevice device in pairedDeviceList)
                {
                    if (device != null && !string.IsNullOrWhiteSpace(device.Name) && BluetoothConfig.FilterScannedDeviceBy.Any(x =>
                    {
                        if (device.Name.ToLower().StartsWith(x.ToLower()))
                        {
                            return true;
                        }
                        return false;
                    }))
                    {
                        pList.Add(new BluetoothConnection()
                        {
                            DeviceName = device.Name,
                            DeviceID = device.Address
                        });

                    }
                    
                }
            }
            return pList;
        }
        /// <summary>
        /// Writes the request bytes in one call. A null DataToWrite writes nothing and still
        /// returns true. A null outputStream, as when no connection exists, ends in the general
        /// catch and returns false.
        /// </summary>
        public bool WriteToDevice(ApiRequest apiRequest)
        {
            var buffer = apiRequest.DataToWrite;
            try
            {

                if (buffer!=null)
                {
                    CrossLogger.Current.Log(LogLevel.Debug, "Writing " + apiRequest.DataToWrite.Length +" bytes" );
                    outputStream.Write(buffer, 0, buffer.Length);                    
                }
                
                return true;

            }
            catch (Java.IO.IOException ex)
            {
                CrossLogger.Current.Log(ex);
                // A "Broken pipe" message means the remote side has gone, so a DeviceDisconnected
                // event is raised. Other I/O errors only log and return false.
                if (!string.IsNullOrWhiteSpace(ex?.Message) && ex.Message.Contains("Broken pipe"))
                {
                    RaiseBluetoothEvent(BluetoothEvent.DeviceDisconnected, BluetoothConnection);
                }

                // The socket and streams are closed and cleared here, without a further event.
                CloseActiveSocket(false);
                return false;
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
                
                return false;
            }
        }

        #endregion
    }
}
