/*
 * Saves an image-info object, whose filter info holds a key and a nested parameter object, to a
 * temporary file. It then reads the text back with a plain JsonConvert call and checks that the
 * parameter returns as its concrete class with its values, along with the region list.
 */
using System.Collections.Generic;
using System.IO;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Newtonsoft.Json;
using Xunit;

namespace SensorPlugin.Tests.Types
{
    public class SidexisSessionFileTests
    {
        [Fact]
        public void SavedImageInfoReadsBackWithItsFilterParameterClass()
        {
            var path = Path.GetTempFileName();
            try
            {
                new SidexisImageInfo
                {
                    ImageId = "7",
                    AnatomicRegions = new List<string> { "18" },
                    FilterInfo = new SidexisFilterInfo
                    {
                        FilterKey = SidexisFilterInfo.SupremeFilterParam.FILTER_KEY,
                        FilterParameter = new SidexisFilterInfo.SupremeFilterParam { Task = Supreme33FilterInfo.TaskName.Hygiene, Sharpness = 0.7 }
                    }
                }.SaveToFile(path);

                // No serializer settings are passed here, so the saved JSON itself must be enough
                // for the reader to pick the parameter class.
                var read = JsonConvert.DeserializeObject<SidexisImageInfo>(File.ReadAllText(path));

                var param = Assert.IsType<SidexisFilterInfo.SupremeFilterParam>(read.FilterInfo.FilterParameter);
                Assert.Equal(Supreme33FilterInfo.TaskName.Hygiene, param.Task);
                Assert.Equal(new[] { "18" }, read.AnatomicRegions);
            }
            finally
            {
                // The finally deletes the file GetTempFileName created, even when an assertion
                // fails.
                File.Delete(path);
            }
        }
    }
}
