/*
 * Plain field holders: a response object nesting a Data object with one string value.
 */
namespace Plugin.CrossBluetooth.MockRepository
{
	class DataResponse
	{
		public int code;
		public string adr;
		public int cid;
		public Data data;
	}

	class Data
	{
		public string value;
	}
}
