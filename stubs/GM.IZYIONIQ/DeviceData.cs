// Stand-in for the device SDK: the transfer objects of the instrument's database.
using System;
using System.Collections.Generic;
using GM.IZYIONIQ.Contracts;
using GM.IZYIONIQ.Contracts.DeviceData;

namespace GM.IZYIONIQ.Contracts.DeviceData
{
    public class Prefix
    {
        public int FactorAsPowerOfTen { get; set; }
    }
}

namespace GM.IZYIONIQ.DeviceData
{
    public class DeviceDataTransferObject : IDeviceData
    {
        public IList<ICustomer> Customers { get; set; } = new List<ICustomer>();
        public IList<ITestEquipment> TestEquipments { get; set; } = new List<ITestEquipment>();
    }

    public class TestEquipmentTransferObject : ITestEquipment
    {
        public string Manufacturer { get; set; }
        public string Type { get; set; }
        public DateTime CalibrationDate { get; set; }
    }

    public class GMObjectTransferObject : IGMObject
    {
        public Guid? Guid { get; set; }
        public string Identification { get; set; }
        public string Name { get; set; }
    }

    public class CustomerTransferObject : GMObjectTransferObject, ICustomer
    {
        public string City { get; set; }
        public string Zip { get; set; }
        public string Street { get; set; }
        public IList<IGMObject> Items { get; set; } = new List<IGMObject>();
    }

    public class MeasureableElectricalObjectTransferObject : GMObjectTransferObject
    {
        public IList<IGMObject> Items { get; set; } = new List<IGMObject>();
    }

    public class DutTransferObject : MeasureableElectricalObjectTransferObject, IDut
    {
        public string Duttype { get; set; }
        public string Serialno { get; set; }
        public string Manufacturer { get; set; }
        public string ProtectionClass { get; set; }
        public string Department { get; set; }
    }

    public class RangedValueTransferObject : IRangedValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Representation { get; set; }
        public Prefix Prefix { get; set; } = new Prefix();
    }
}
