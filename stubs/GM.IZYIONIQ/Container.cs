// Stand-in for the device SDK: the factory for new database objects.
using GM.IZYIONIQ.Contracts;
using GM.IZYIONIQ.Contracts.DeviceData;
using GM.IZYIONIQ.DeviceData;

namespace GM.IZYIONIQ.Unity
{
    public static class Container
    {
        public static IDeviceData CreateDeviceData()
        {
            return new DeviceDataTransferObject();
        }

        public static T CreateGMObject<T>() where T : IGMObject
        {
            object created = typeof(T) == typeof(ICustomer) ? new CustomerTransferObject() : new DutTransferObject();
            return (T)created;
        }
    }
}
