/*
 * Keeps the library's process-wide state in static members and hands out one shared factory
 * object, whose six service implementations are created together. Callers are expected to call
 * Configure first, then Init with credentials, then GetInstance followed by one of the
 * GetIoddService accessors. Init builds the factory only after the protection check reports
 * success, and GetInstance throws until then. Configure, Init and CheckInit all go through the
 * same lock, so the options and the singleton are read and written against a single initialization
 * state.
 */
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    public class IoddServiceFactory
    {
        private static IoddServiceFactory mServiceFactory;

        private static ILoggerFactory _loggerFactory;

        /// <summary>
        /// When no factory has been assigned, the getter returns a new NullLoggerFactory on each
        /// read. GetLogger therefore still works before logging is set up, and its loggers discard
        /// all output.
        /// </summary>
        internal static ILoggerFactory LoggerFactory
        {
            get => _loggerFactory ?? new NullLoggerFactory();
            set => _loggerFactory = value;
        }

        /// <summary>
        /// Options used until Configure succeeds: no IODD path, both the device catalog and the
        /// parser cache left enabled, and no finder key.
        /// </summary>
        private static LibraryOptions options = new LibraryOptions(null, false, false, null);

        /// <summary>
        /// Guards the protection-state check and the creation of the singleton, so concurrent Init
        /// calls create at most one factory.
        /// </summary>
        private static object lockObject = new object();

        Interfaces.IServiceIoddFiles mServiceIoddFiles;

        Interfaces.IServiceIoddProcessItems mServiceIoddProcessItems;

        Interfaces.IServiceIoddParameters mServiceIoddParameters;

        Interfaces.IServiceIoddEvents mServiceIoddEvents;

        Interfaces.IServiceIoddInfo mServiceIoddInfo;

        Interfaces.IServiceIoddCommunication mServiceIoddCommunication;

        /// <summary>
        /// Private, so the only way to get an instance is Init followed by GetInstance. On a new
        /// object every service field starts null, so each of the six is filled with a new
        /// implementation.
        /// </summary>
        private IoddServiceFactory()
        {
            if (mServiceIoddFiles == null)
            {
                mServiceIoddFiles = new ServiceIoddFiles();
            }

            if (mServiceIoddProcessItems == null)
            {
                mServiceIoddProcessItems = new ServiceIoddProcessItems();
            }

            if (mServiceIoddParameters == null)
            {
                mServiceIoddParameters = new ServiceIoddParameters();
            }

            if (mServiceIoddEvents == null)
            {
                mServiceIoddEvents = new ServiceIoddEvents();
            }

            if (mServiceIoddInfo == null)
            {
                mServiceIoddInfo = new ServiceIoddInfo();
            }

            if (mServiceIoddCommunication == null)
            {
                mServiceIoddCommunication = new ServiceIoddCommunication();
            }
        }

        /// <summary>
        /// Options can change only before initialization. Once CheckInit returns true, this and the
        /// other Configure overloads leave the existing options unchanged and do not report it.
        /// </summary>
        public static void Configure(bool disableDeviceCatalog, bool disableParserCache)
        {
            if (!CheckInit())
            {
                options = new LibraryOptions(null, disableDeviceCatalog, disableParserCache, string.Empty);
            }
        }

        public static void Configure(string ioddPath, bool disableDeviceCatalog, bool disableParserCache)
        {
            if (!CheckInit())
            {
                options = new LibraryOptions(ioddPath, disableDeviceCatalog, disableParserCache, string.Empty);
            }
        }

        public static void Configure(string ioddPath, bool disableDeviceCatalog, bool disableParserCache, string ioddFinderKey)
        {
            if (!CheckInit())
            {
                options = new LibraryOptions(ioddPath, disableDeviceCatalog, disableParserCache, ioddFinderKey);
            }
        }

        public static LibraryOptions GetConfiguration()
        {
            return options;
        }

        public static ILogger<T> GetLogger<T>()
        {
            return LoggerFactory.CreateLogger<T>();
        }

        /// <summary>
        /// The credentials are always passed to the protection object. The factory is created only
        /// if that object then reports itself initialized and no factory exists yet, so a second
        /// successful Init keeps the first factory and its services.
        /// </summary>
        public static void Init(string pUser, string pPassword)
        {
            lock (lockObject) {
                LibraryProtection.getInstance().init(pUser, pPassword);

                if (LibraryProtection.getInstance().isInitialized() && mServiceFactory == null)
                {
                    mServiceFactory = new IoddServiceFactory();
                }
            }
        }

        public static bool CheckInit()
        {
            lock (lockObject)
            {
                return LibraryProtection.getInstance().isInitialized();
            }
        }
        /// <summary>
        /// Throws instead of returning null when Init has not succeeded; after that, every caller
        /// gets the same instance.
        /// </summary>
        public static IoddServiceFactory GetInstance()
        {
           ThrowIfNotInitialized();
           return mServiceFactory;
        }

        public static void ThrowIfNotInitialized()
        {
            if (!CheckInit()) {
                throw new ZennetraDefaultException(BackendErrorCode.AccessDenied, "Library is protected and not released. init Function wasn't called...");
            }
        }

        /// <summary>
        /// These accessors return the objects built in the constructor, so all callers share the
        /// same service instances.
        /// </summary>
        public Interfaces.IServiceIoddFiles GetIoddServiceFiles()
        {
            return mServiceIoddFiles;
        }

        public Interfaces.IServiceIoddProcessItems GetIoddServiceProcessItems()
        {
            return mServiceIoddProcessItems;
        }

        public Interfaces.IServiceIoddParameters GetIoddServiceParameters()
        {
            return mServiceIoddParameters;
        }

        public Interfaces.IServiceIoddEvents GetIoddServiceEvents()
        {
            return mServiceIoddEvents;
        }

        public Interfaces.IServiceIoddInfo GetIoddServiceInfo()
        {
            return mServiceIoddInfo;
        }
        public Interfaces.IServiceIoddCommunication GetIoddServiceCommunication()
        {
            return mServiceIoddCommunication;
        }
    }
}
