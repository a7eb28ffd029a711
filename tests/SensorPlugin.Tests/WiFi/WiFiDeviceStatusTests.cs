/*
 * Feeds a sequence of unit status documents to a WiFi device and checks which image statuses it
 * reports. The private handler OnPritenorDeviceStatus is invoked by reflection with each XML
 * document, as if the unit's status event had fired, and the device's OnImageStatusChanged events
 * are collected in the order they arrive.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Services;
using Xunit;
using Unit = Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.PritenorDevice;

namespace SensorPlugin.Tests.WiFi
{
    public class WiFiDeviceStatusTests
    {
        /// <summary>
        /// The unit's status documents, as the device service pushes them to the handler PritenorDevice hooks to its
        /// status event, and the states the WiFi device reports to the acquisition manager.
        /// </summary>
        [Fact]
        public void AnExposure_IsReportedUntilTheImageIsAvailable_ThenTheUnitWaitsAgain()
        {
            // The serial SN-0043 given to the unit here is the same SensorSerial that each
            // document below carries.
            var unit = new Unit(new PritenorServiceLib.PritenorDeviceClass("PAT-0002", new[] { "127.0.0.1", "SN-0043" }));
            var device = new WiFiDevice(unit, "wifi", new DeviceManager(null), null, null);
            var reported = new List<ImageStatus>();
            device.OnImageStatusChanged += (sender, e) => reported.Add(e.Status);
            var onDeviceStatus = typeof(Unit).GetMethod("OnPritenorDeviceStatus", BindingFlags.Instance | BindingFlags.NonPublic);

            // The documents go from an exposure under way, through an image becoming available, to
            // the image being read and then gone.
            foreach (var (deviceState, dataReady, sensorState) in new[]
            {
                ("Transfer", "NoImage", "Exposing"),
                ("Transfer", "ImageAvailable", "Idle"),
                ("ImageRead", "ImageAvailable", "Idle"),
                ("ImageRead", "NoImage", "Idle"),
            })
            {
                onDeviceStatus.Invoke(unit, new object[]
                {
                    new XElement("DeviceStatusInformation",
                        new XElement("DeviceState", deviceState),
                        new XElement("DataReady", dataReady),
                        new XElement("SensorState", sensorState),
                        new XElement("SensorErrorCode", "0"),
                        new XElement("SensorSerial", "SN-0043")).ToString(),
                });
            }

            // The four documents must produce exactly these four statuses in this order: Exposing
            // during the exposure, Reading while the image is available during Transfer, Exposed
            // once it is read, and Capturing when the unit waits again.
            Assert.Equal(new[] { ImageStatus.Exposing, ImageStatus.Reading, ImageStatus.Exposed, ImageStatus.Capturing }, reported.ToArray());
        }
    }
}
