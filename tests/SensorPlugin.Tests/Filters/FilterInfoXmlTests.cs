/*
 * Writes the filter and sensor settings types to XML and reads them back, checking which fields
 * survive and what fills in for what was never set. The Omega, Select and Supreme33 infos each go
 * through their own serializer pair. The host's Select parameter goes through
 * ToSelectFilterParameter before being read. The sensor settings are read both from a full
 * document and from an empty one. Old spellings must be accepted, and a value that can't be parsed
 * must throw.
 */
using System;
using System.Linq;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using Xunit;
using OmegaSerialization = Evvovik.Filters.Omega.V1.Types.FilterInfoSerialization;
using OmegaFilterInfo = Evvovik.Filters.Omega.V1.Types.OmegaFilterInfo;

namespace SensorPlugin.Tests.Filters
{
    public class FilterInfoXmlTests
    {
        [Fact]
        public void OmegaFilterInfo_RoundTripsThroughXml()
        {
            // Only OmegaParam and Sharpness are set here, so the later asserts on slope and task
            // preferences read values the test never wrote.
            var info = OmegaFilterInfo.Default;
            info.OmegaParam = OmegaFilterInfo.OmegaFilterParamSettings.IO7_PERIO;
            info.Sharpness = 42;

            var read = OmegaSerialization.DeserializeOmegaFilterInfo(OmegaSerialization.SerializeOmegaFilterInfo(info));

            Assert.Equal(OmegaFilterInfo.OmegaFilterParamSettings.IO7_PERIO, read.OmegaParam);
            Assert.Equal(42, read.Sharpness);
            // These values come from Default or from the reader itself; either way a round trip
            // must give four task preferences with sharpness 70, 70, 60 and 75, and IO7_ENDO
            // second.
            Assert.Equal(-ushort.MaxValue, read.LutTransform.Slope);
            Assert.Equal(new[] { 70.0, 70.0, 60.0, 75.0 }, read.TaskPreferences.Select(p => p.Sharpness));
            Assert.Equal(OmegaFilterInfo.OmegaFilterParamSettings.IO7_ENDO, read.TaskPreferences[1].TaskName);
        }

        [Fact]
        public void SelectAndSupremeFilterInfo_RoundTripThroughXml()
        {
            var select = new SelectFilterInfo
            {
                Enhancement = SelectFilterInfo.EnhancementMode.EdgeHigh,
                Binning = SelectFilterInfo.BinningMode.Binned2x2,
                LutTransform = new LutTransformInfo { TotalGrays = 4096, MaximumGray = 4000, Gamma = 0.8 }
            };
            // No LutTransform is given, which is why the Supreme33 info is expected to read back
            // with a null one.
            var supreme = new Supreme33FilterInfo { Sharpness = 55.5, Task = Supreme33FilterInfo.TaskName.Hygiene };

            var readSelect = FilterInfoSerialization.DeserializeSelectFilterInfo(FilterInfoSerialization.SerializeSelectFilterInfo(select));
            var readSupreme = FilterInfoSerialization.DeserializeSupreme33FilterInfo(FilterInfoSerialization.SerializeSupreme33FilterInfo(supreme));

            Assert.Equal(SelectFilterInfo.EnhancementMode.EdgeHigh, readSelect.Enhancement);
            Assert.Equal(SelectFilterInfo.BinningMode.Binned2x2, readSelect.Binning);
            Assert.Equal(4000, readSelect.LutTransform.MaximumGray);
            Assert.Equal(0.8, readSelect.LutTransform.Gamma);
            Assert.Equal(55.5, readSupreme.Sharpness);
            Assert.Equal(Supreme33FilterInfo.TaskName.Hygiene, readSupreme.Task);
            // A missing LUT must stay null after reading and must not be replaced by a default
            // object.
            Assert.Null(readSupreme.LutTransform);
        }

        [Fact]
        public void OldBinningSpelling_IsReadAsBinned2x2()
        {
            // These documents hold nothing but a single-n Binning element, so both readers must
            // accept that spelling and must parse with every other field missing.
            const string select = "<SelectFilterInfo><Binning>Bined2x2</Binning></SelectFilterInfo>";
            const string supreme = "<Supreme33FilterInfo><Binning>Bined2x2</Binning></Supreme33FilterInfo>";

            Assert.Equal(SelectFilterInfo.BinningMode.Binned2x2, FilterInfoSerialization.DeserializeSelectFilterInfo(select).Binning);
            Assert.Equal(Supreme33FilterInfo.BinningMode.Binned2x2, FilterInfoSerialization.DeserializeSupreme33FilterInfo(supreme).Binning);
        }

        [Fact]
        public void SelectFilterParameter_ForTheHost_KeepsItsBinning()
        {
            // The host's Select parameter carries Binned2x2; ToSelectFilterParameter turns it into
            // a document that the Select reader must map back to the same mode.
            var info = new SidexisFilterInfo
            {
                FilterParameter = new SidexisFilterInfo.SelectFilterParam
                {
                    Binning = SelectFilterInfo.BinningMode.Binned2x2,
                    LutTransform = new LutInfo()
                }
            };

            Assert.Equal(SelectFilterInfo.BinningMode.Binned2x2, FilterInfoSerialization.DeserializeSelectFilterInfo(info.ToSelectFilterParameter()).Binning);
        }

        [Fact]
        public void SensorSettings_DefaultsRoundTripAndMissingSectionsKeepConstructorValues()
        {
            // The defaults must survive a round trip: EdgePro enhancement, Supreme sharpness 70,
            // and five task preferences with Restorative at 50.
            var read = SensorSettingsSerialization.Deserialize(SensorSettingsSerialization.Serialize(SensorSettings.Default));

            Assert.Equal(SensorSettings.SelectSettings.EnhancementMode.EdgePro, read.Select.Enhancement);
            Assert.Equal(70, read.Supreme.Sharpness);
            Assert.Equal(5, read.Supreme.TaskPreferences.Count);
            Assert.Equal(50, read.Supreme.TaskPreferences.Single(p => p.Task == SensorSettings.SupremeSettings.TaskName.Restorative).Sharpness);

            // A document without sections must still give a Select object and an empty, not null,
            // preference list; since Default has five preferences, these values come from the
            // constructor rather than from Default.
            var empty = SensorSettingsSerialization.Deserialize("<SensorSettings />");
            Assert.NotNull(empty.Select);
            Assert.Empty(empty.Supreme.TaskPreferences);
        }

        [Fact]
        public void MalformedDocument_Throws()
        {
            // A Sharpness that is not a number must end in InvalidOperationException rather than
            // fall back to a default.
            Assert.Throws<InvalidOperationException>(() => OmegaSerialization.DeserializeOmegaFilterInfo("<OmegaFilterInfo><Sharpness>x</Sharpness></OmegaFilterInfo>"));
        }
    }
}
