// Stands in for DirectShowLib: DsDevice and FilterCategory, listing DirectShow devices through the
// system device enumerator.
namespace DirectShowLib {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    ///     A DirectShow device of one filter category.
    /// </summary>
    public class DsDevice {
        private DsDevice(string name, string devicePath) {
            Name = name;
            DevicePath = devicePath;
        }

        /// <summary>
        ///     The friendly name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     The display name of the device moniker, as DirectShowLib gives it; unique per device.
        /// </summary>
        public string DevicePath { get; }

        /// <summary>
        ///     Lists the devices of the category; empty when it has none.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category) {
            var devices = new List<DsDevice>();
            var deviceEnumerator = (ICreateDevEnum)new CreateDevEnum();
            // S_FALSE (no devices of the category) leaves the enumerator null.
            deviceEnumerator.CreateClassEnumerator(ref category, out var monikers, 0);
            if (monikers == null) {
                return devices.ToArray();
            }

            var moniker = new IMoniker[1];
            var propertyBagId = typeof(IPropertyBag).GUID;
            while (monikers.Next(1, moniker, IntPtr.Zero) == 0) {
                moniker[0].BindToStorage(null, null, ref propertyBagId, out var bag);
                ((IPropertyBag)bag).Read("FriendlyName", out var friendlyName, IntPtr.Zero);
                moniker[0].GetDisplayName(null, null, out var displayName);
                devices.Add(new DsDevice((string)friendlyName, displayName));
            }

            return devices.ToArray();
        }

        /// <summary>
        ///     CLSID_SystemDeviceEnum.
        /// </summary>
        [ComImport, Guid("62BE5D10-60EB-11d0-BD3B-00A0C911CE86")]
        private class CreateDevEnum {
        }

        [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ICreateDevEnum {
            void CreateClassEnumerator([In] ref Guid clsidDeviceClass, out IEnumMoniker ppEnumMoniker, int dwFlags);
        }

        [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyBag {
            [PreserveSig]
            int Read([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [MarshalAs(UnmanagedType.Struct)] out object pVar, IntPtr pErrorLog);
        }
    }

    /// <summary>
    ///     DirectShow filter categories.
    /// </summary>
    public static class FilterCategory {
        /// <summary>
        ///     CLSID_VideoInputDeviceCategory.
        /// </summary>
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");

        /// <summary>
        ///     CLSID_AudioInputDeviceCategory.
        /// </summary>
        public static readonly Guid AudioInputDevice = new Guid("33D9A762-90C8-11d0-BD43-00A0C911CE86");
    }
}
