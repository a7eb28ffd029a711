using System;
using Evvovik.Api.Common.V2.Settings;
using Evvovik.Api.Common.V2.ViewFilter;
using Evvovik.Filters.Omega.V1;
using Evvovik.Melretra.Filters;
using Xunit;
using OmegaFilterInfo = Evvovik.Filters.Omega.V1.Types.OmegaFilterInfo;
using OmegaSerialization = Evvovik.Filters.Omega.V1.Types.FilterInfoSerialization;

namespace SensorPlugin.Tests.Filters
{
    public class FilterEngineTests
    {
        private sealed class Host : IFilterUpdater, ISettingsGateway
        {
            public void InvalidateFilter() { }
            public T TryLoad<T>(string key, SettingsScope scope) => default(T);
            public void Save<T>(string key, T value, SettingsScope scope) { }
        }

        private static readonly ushort[] Edge = { 1000, 1000, 2000, 2000 };

        // Runs process on pixels laid out in rows of width pixels, each row padded by one pixel.
        private static ushort[] Run(Action<ImageHeader, byte[], byte[]> process, int width, int maxGray, ushort[] pixels)
        {
            var header = new ImageHeader(width * 2 + 2, width, pixels.Length / width, PixelColorFormat.Gray16, maxGray);
            var input = new byte[header.Stride * header.Height];
            var output = new byte[input.Length];
            for (int i = 0; i < pixels.Length; i++)
                BitConverter.GetBytes(pixels[i]).CopyTo(input, i / width * header.Stride + i % width * 2);
            process(header, input, output);
            var result = new ushort[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
                result[i] = BitConverter.ToUInt16(output, i / width * header.Stride + i % width * 2);
            return result;
        }

        private static ushort[] RunOmega(OmegaFilterInfo info, int maxGray, int width, params ushort[] pixels)
        {
            var filter = new OmegaFilter(new Host(), null, new Host());
            filter.Restore(OmegaSerialization.SerializeOmegaFilterInfo(info));
            return Run(filter.Process, width, maxGray, pixels);
        }

        [Fact]
        public void Omega_DefaultLutInvertsGreysOverPaddedRows()
        {
            var info = OmegaFilterInfo.Default;
            info.Sharpness = 0;

            Assert.Equal(new ushort[] { 65535, 64535, 25535, 0 }, RunOmega(info, 65535, 2, 0, 1000, 40000, 65535));
        }

        [Theory]
        [InlineData(0, new ushort[] { 1000, 1000, 2000, 2000 })]
        [InlineData(60, new ushort[] { 1000, 800, 2200, 2000 })]
        public void Omega_SharpnessIsTheUnsharpMaskAmountOnAnEdge(int sharpness, ushort[] expected)
        {
            var info = new OmegaFilterInfo { Sharpness = sharpness };

            Assert.Equal(expected, RunOmega(info, 65535, 4, Edge));
        }

        [Fact]
        public void Omega_ClampsToZeroAndMaxGrayValue()
        {
            var info = new OmegaFilterInfo { Sharpness = 100 };

            Assert.Equal(new ushort[] { 100, 0, 4095, 4000 }, RunOmega(info, 4095, 4, 100, 100, 4000, 4000));
        }

        [Theory]
        [InlineData(SelectFilterInfo.EnhancementMode.None, new ushort[] { 1000, 1000, 2000, 2000 })]
        [InlineData(SelectFilterInfo.EnhancementMode.Smooth, new ushort[] { 1000, 1333, 1667, 2000 })]
        [InlineData(SelectFilterInfo.EnhancementMode.EdgeHigh, new ushort[] { 1000, 667, 2333, 2000 })]
        public void Select_EnhancementModeChoosesSmoothingOrEdgeStrength(SelectFilterInfo.EnhancementMode mode, ushort[] expected)
        {
            var filter = new SelectFilter(new Host(), null);
            filter.Restore(FilterInfoSerialization.SerializeSelectFilterInfo(new SelectFilterInfo { Enhancement = mode }));

            Assert.Equal(expected, Run(filter.Process, 4, 65535, Edge));
        }

        [Theory]
        [InlineData(Supreme33FilterInfo.TaskName.General, new ushort[] { 1000, 767, 2233, 2000 })]
        [InlineData(Supreme33FilterInfo.TaskName.Restorative, new ushort[] { 1000, 833, 2167, 2000 })]
        public void Supreme33_TaskPicksItsPreferredSharpness(Supreme33FilterInfo.TaskName task, ushort[] expected)
        {
            var filter = new Supreme33Filter(new Host(), null, new Host());
            filter.Restore(FilterInfoSerialization.SerializeSupreme33FilterInfo(new Supreme33FilterInfo { Sharpness = 1.0, Task = task }));

            Assert.Equal(expected, Run(filter.Process, 4, 65535, Edge));
        }
    }
}
