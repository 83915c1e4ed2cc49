using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using Xamarin.Forms;
using System.Threading.Tasks;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.Classes.Messages;

namespace DrateMex.Classes.IODDDownload
{
	public partial class IODDCatalogueUpdater
	{
		AppSettings _appSettings;

		//Object for thread safety
		private static readonly object _lockObject = new object();

		//Public fields
		public bool _isDownloadingCancellationRequested;
		public zennetraPopupProgressPage _progressDialog;
		public bool _isDownloadingInProgress;
		DownloadHelper _downloadHelper;
		public double lpercent;
		public double totalIODDfilesdownloaded;
		public double totalIODDfilesAvailable;

		private static IODDCatalogueUpdater _instance;

        //Singletone instance
        public static IODDCatalogueUpdater Instance
        {
            get
            {
                lock (_lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new IODDCatalogueUpdater();
                    }

                    return _instance;
                }
            }
        }

        //Downloader helper instace
        public DownloadHelper DownloaderHelperInstance
		{
			get
			{
				if (_downloadHelper == null)
				{
					_downloadHelper = new DownloadHelper();
				}

				return _downloadHelper;
			}
		}

		//Last updated time string
		public string LastUpdatedDate = "";
		
		//Constructor
		private IODDCatalogueUpdater()
		{
			_appSettings = App.Database.GetAppSettings();
		}

		public static List<Content> GetUniqueDevicesList(List<Content> jsonArray)
		{
			Dictionary<Tuple<int, int>, string> vendorIdDeviceIdToIoLinkVer = new Dictionary<Tuple<int, int>, string>();
			Dictionary<Tuple<int, int>, long> vendorIdDeviceIdToUploadDate = new Dictionary<Tuple<int, int>, long>();
			foreach (Content c in jsonArray)
			{
				Tuple<int, int> vIdDId = Tuple.Create(c.VendorId, c.DeviceId);
				vendorIdDeviceIdToUploadDate.TryGetValue(vIdDId, out long uploadDate);
				vendorIdDeviceIdToUploadDate[vIdDId] = Math.Max(uploadDate, c.UploadDate);

				if (vendorIdDeviceIdToIoLinkVer.ContainsKey(vIdDId))
				{
					if (c.IoLinkRev == "1.1")
					{
						vendorIdDeviceIdToIoLinkVer[vIdDId] = c.IoLinkRev; 
					}
				}
				else
				{
					vendorIdDeviceIdToIoLinkVer.Add(vIdDId, c.IoLinkRev);
				}
			}

			List<Content> listRet = new List<Content>();

			foreach (Tuple<int, int> vdi in vendorIdDeviceIdToIoLinkVer.Keys)
			{
				Content content = new Content();
				content.VendorId = vdi.Item1;
				content.DeviceId = vdi.Item2;
				content.IoLinkRev = vendorIdDeviceIdToIoLinkVer[vdi];
				content.UploadDate = vendorIdDeviceIdToUploadDate[vdi];
				listRet.Add(content);
			}

			return listRet;
		}

		// This function will be called before starting the download.  This function downloads an
		// IODD reference file that contains the list of the latest IODD devices. From this
		// reference file, we will be getting exact IODD files to download.
		// Input : none
		// Ouput : the directory path where the IODD reference file was downloaded
		public string DownloadIoddReferenceFileAndGetItsDirectory()
		{
			string sourceDirectory = "";
			try 
			{
				VendorInfo vendorInfo = DownloaderHelperInstance.GetDeviceDownloadURL(Constants.ZennetraVendorId);
				sourceDirectory = DownloaderHelperInstance.DownloadJsonFilesPerVendor(vendorInfo);
			} 
			catch (Exception e)
			{
				e.WriteExceptionToConsole(false, "DownloadIoddReferenceFileAndGetItsDirectory");
			}

			return sourceDirectory;
		}

		//Helper function to create the zip directory
		public static string CreateZipDirectoryForIoddCatalogue()
		{
			string filesPath = App.zipLocationPath;

			DirectoryInfo dir = new DirectoryInfo(filesPath);
			if (!dir.Exists) 
			{
				dir.Create();
			}

			return filesPath;
		}

		//Helper function to create the IODD directory
		public static string CreateIoddDirectory()
		{
			string filesPath = App.IODDCataloguePath;
			DirectoryInfo dir = new DirectoryInfo(filesPath);
			if (!dir.Exists) 
			{
				dir.Create();
			}

			return filesPath;
		}

		//Helper function to create the IODD directory per device id
		public static string CreateFolderForExtraction(string path, string deviceId, string vendorId)
		{
			if (!path.EndsWith("/"))
			{
				path += Path.DirectorySeparatorChar;
			}

			//create vendor folder if not exists
			path = path + vendorId + Path.DirectorySeparatorChar;
			DirectoryInfo dirVendor = new DirectoryInfo(path);
			if (!dirVendor.Exists)
			{
				dirVendor.Create();
			}

			path = path + deviceId + Path.DirectorySeparatorChar;

			DirectoryInfo dir = new DirectoryInfo(path);
			if (!dir.Exists) 
			{
				dir.Create();
			}

			return path;
		}

		// Helper function for Extracting the 1.xml file only from the downloaded zip file for each
		// particular deviceid. We can have both 1.xml and 1-de.xml files in the ziip!
		// We will be parsing the 1.xml file only and not bothering about 1-de.xml
		public static string ExtractFileToDirectory(string extractPath, string zipPath, string deviceId, string vendorId)
		{
			string path = CreateFolderForExtraction(extractPath, deviceId, vendorId);
			//Set Path for Extraction of the 1.xml file
			string extractedFilePath = "";
			int entriesTracked = 0;
			//Extract 1.xml file from the zip file
			try
			{
				using (ZipArchive archive = ZipFile.OpenRead(zipPath))
				{
					foreach (var entry in archive.Entries)
					{
						if (entry.FullName.EndsWith("1.xml", StringComparison.OrdinalIgnoreCase) || entry.FullName.EndsWith("1-de.xml", StringComparison.OrdinalIgnoreCase))
						{
							//variables for directory traversal exploit fix

							var destinationPath = Path.GetFullPath(Path.Combine(path, entry.FullName));
							var isValidPath = destinationPath.StartsWith(path, StringComparison.Ordinal);
							if (isValidPath)
							{
								entry.ExtractToFile(destinationPath, true);
								extractedFilePath = entry.FullName;
							}
							
							entriesTracked++;

							//Both 1.xml and 1-de.xml files are in zip so break after tracking both. so that if at all a third xml file is there it will be ignored.
							if(entriesTracked > 1)
							{
								break;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				e.WriteExceptionToConsole(false, "ExtractFileToDirectory");
			}
			return extractedFilePath;
		}

		// This function stores the time of successful download in appsettings whenever the download process
		// is successfully over
		public async void StoreLastUpdatedInfo()
		{
			try
			{
				if (lpercent > 0)
				{
					_appSettings.SuccessfulDownloadPercent = lpercent;
					_appSettings.LastWLANConnectionName = "(" + totalIODDfilesdownloaded.ToString() + " / " + totalIODDfilesAvailable.ToString() + ")";
				}
               
				_appSettings.LastIODDUpdateDate = DateTime.Now.ToString("dd-MM-yyyy");

				await App.Database.SetAppSettings(_appSettings);
			}
			catch(Exception e)
			{
				e.WriteExceptionToConsole(false, "StoreLastUpdatedInfo");
			}
		}

		// This function gives the date of the last download with the downloaded / available IODD count
		// StoreLastUpdatedInfo keeps, read again from the database when asked
		public string GetLastUpdatedInfo(bool reloadSettings)
		{
			if (reloadSettings || _appSettings == null)
			{
				_appSettings = App.Database.GetAppSettings();
			}

			LastUpdatedDate = ((_appSettings?.LastIODDUpdateDate ?? "") + " " + (_appSettings?.LastWLANConnectionName ?? "")).Trim();
			return LastUpdatedDate;
		}

		// The percentage of the IODD catalogue the last download stored
		public double GetLastUpdatedPercentage()
		{
			return _appSettings?.SuccessfulDownloadPercent ?? 0;
		}

		//This function gets a list of Content Object from the directory path for an IODD reference file
		//which was downloaded just before calling this function.
		public List<Content> GetZennetraDeviceInfoList(List<Content> deviceList, string sourceDir)
		{
			try
			{
				JsonParse jsonParse = new JsonParse();
				string file = Directory.GetFiles(sourceDir)[0];
				deviceList = jsonParse.ReadJson(file);
				deviceList = GetUniqueDevicesList(deviceList);
				return deviceList;
			}
			catch(Exception e)
			{
				e.WriteExceptionToConsole(false, "GetZennetraDeviceInfoList");
				deviceList = new List<Content>();
				return deviceList;
			}
		}

		//This function creates IODDQuickLook Directory if it does not exist
		//returns void
		//input param: none
		public void CreateZennetraQuickLookFolder()
		{
			try
			{
				DirectoryInfo ioddQuickLookPath = new DirectoryInfo(App.DirectoryService.zennetraQuickLookPath());
				if (!ioddQuickLookPath.Exists)
				{
					ioddQuickLookPath.Create();
				}
			}
			catch(Exception e)
			{
				e.WriteExceptionToConsole(false, "CreateZennetraQuickLookFolder");
			}
		}

		//This function cancels the download periodic task
		public void CancelDownloading()
		{
			_isDownloadingCancellationRequested = true;
			_isDownloadingInProgress = false;
			GetLastUpdatedInfo(true);
		}

		//This function would be called after extracting a single successfully download model
		//so that it will be added to IoddSuccessfulDownload Table in the database. This function
		//would also update the progress bar by telling how many models have been downloaded and
		//how many still to go.
		public async Task UpdateDownloadedIODDInfoAndProgressBar(string extractPath,
										             string zipPath,
										             IoddSuccessfulDownloadInfo ioddDownloadInfo,
										             int currentDeviceIndex,
										             int totalDevices,
										             double progressPercentage,
			                                         string deviceId, 
													 string vendorId)
		{
			string result = ExtractFileToDirectory(extractPath, zipPath, deviceId, vendorId);
            ioddDownloadInfo.FileName = result;
            ioddDownloadInfo.DownloadDate = DateTime.Now;

            await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(ioddDownloadInfo).ConfigureAwait(true);

			lpercent += progressPercentage;
			totalIODDfilesdownloaded = currentDeviceIndex;
			totalIODDfilesAvailable = totalDevices;
			if (currentDeviceIndex == totalDevices)
			{
				lpercent = 100;
			}

			UpdateProgressBar(lpercent, totalIODDfilesdownloaded, totalIODDfilesAvailable);
			StoreLastUpdatedInfo();
		}

		//This function updates the progress bar and closes the popup if the download is
		//100% completed
		public void UpdateProgressBar(double lpercent, double totalIODDDownloaded, double totalIODDAvailable)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (_progressDialog != null)
				{
					if (lpercent < 100)
					{
						this._progressDialog?.SetProgress(Convert.ToInt16(lpercent), totalIODDDownloaded, totalIODDAvailable);

						//Stops filling the progress bar if user has requested for cancellation
						if (_isDownloadingCancellationRequested == false)
						{
							MessagingCenter.Send<DownloadProgressNotificationMessage, int>(new DownloadProgressNotificationMessage(), Constants.MessagingKeyDownloadNotification, Convert.ToInt16(Math.Round(lpercent)));
						}
					}
					else
					{
						this._progressDialog?.SetProgress(Convert.ToInt16(100), totalIODDDownloaded, totalIODDAvailable);
						this._progressDialog?.Close();
						_isDownloadingInProgress = false;

						StoreLastUpdatedInfo();
						GetLastUpdatedInfo(true);
						MessagingCenter.Send(new IODDCatalogueDownloadCancelMessage(), Constants.MessagingKeyCatalogueDownloadCancel);
					}
				}
			});
		}

		//This function cancels the IODD Download when ever user clicks on the cancel button
		public void OnCancelButtonClicked(object sender, EventArgs e)
		{
			OnCancelButtonClicked();
		}

		//This function cancels the IODD Download when ever user clicks on the cancel button
		public void OnCancelButtonClicked()
		{

			if (_progressDialog != null)
			{
				_progressDialog.OnActionButtonClicked -= OnCancelButtonClicked;
			}
			DownloadHelper.CancelCurrentDownload();
			_isDownloadingInProgress = false;
			CancelDownloading();
			MessagingCenter.Send(new IODDUpdatePageCancelMessage(), Constants.MessagingKeyIODDUpdatePageCancel);
			MessagingCenter.Send(new IODDCatalogueDownloadCancelMessage(), Constants.MessagingKeyCatalogueDownloadCancel);
			MessagingCenter.Send(new StopDownloadingTaskMessage(), Constants.MessagingKeyStopDownloadingTaskMessage);

		}
	}
}
