/*
 * Holds per-sensor user settings as two nested groups, Supreme and Select, each with its own
 * enums, and supplies a Default factory for each group and for the whole. The classes expose
 * public fields and parameterless constructors so SensorSettingsSerialization can round-trip them
 * as XML. Each Default property builds a new object on every read, so callers may change the
 * result freely.
 */
using System.Collections.Generic;

namespace Evvovik.Melretra.Filters
{
    public class SensorSettings
    {
        public SupremeSettings Supreme;
        public SelectSettings Select;

        /// <summary>
        /// Deserialization goes through this constructor, so XML lacking a Supreme or Select
        /// element yields empty groups (Sharpness 0, Task General, no preferences, Enhancement
        /// None), not the Default values.
        /// </summary>
        public SensorSettings()
        {
            Supreme = new SupremeSettings();
            Select = new SelectSettings();
        }

        public static SensorSettings Default
        {
            get
            {
               return new SensorSettings() { Select= SelectSettings.Default , Supreme = SupremeSettings.Default};
            }
        }

        public class SupremeSettings
        {
            public enum TaskName
            {
                General = 0,
                Endodontic = 1,
                Periodontic = 2,
                Restorative = 3,
                Hygiene = 4
            }

            public enum BinningMode
            {
                Unbinned = 0,

                Binned2x2 = 1
            }

            public TaskName Task;
            public BinningMode Binning;

            public double Sharpness;

            public List<TaskPreference> TaskPreferences;

            public SupremeSettings()
            {
                // The list must exist before Default runs: its TaskPreferences initializer has no
                // new, so it calls Add on this list.
                TaskPreferences = new List<TaskPreference>();
            }

            public static SupremeSettings Default
            {
                get
                {
                    // The top-level Sharpness of 70 matches the General entry; Restorative is the
                    // only task given 50.
                    return new SupremeSettings()
                    {
                        Task = TaskName.General,
                        Binning = BinningMode.Unbinned,
                        Sharpness = 70,
                        TaskPreferences =
                        {
                            new TaskPreference(TaskName.General, 70),
                            new TaskPreference(TaskName.Endodontic, 70),
                            new TaskPreference(TaskName.Hygiene, 70),
                            new TaskPreference(TaskName.Periodontic, 70),
                            new TaskPreference(TaskName.Restorative, 50),
                        }
                    };
                }
            }

            public class TaskPreference
            {
                public TaskName Task;
                public double Sharpness;

                /// <summary>
                /// XmlSerializer needs this parameterless constructor to create list entries when
                /// reading, since the two-argument one would otherwise hide the implicit default.
                /// </summary>
                public TaskPreference()
                {
                }

                public TaskPreference(TaskName task, double sharpness)
                {
                    Task = task;
                    Sharpness = sharpness;
                }
            }
        }

        public class SelectSettings
        {
            public enum BinningMode
            {
                Unbinned = 0,

                Binned2x2 = 1
            }

            public enum EnhancementMode
            {
                None = 0,
                Smooth = 1,
                EdgeLow = 2,
                EdgeHigh = 3,
                EdgePro = 4
            }

            public EnhancementMode Enhancement;
            public static SelectSettings Default {
                get
                {
                    return new SelectSettings()
                    {
                        Enhancement = EnhancementMode.EdgePro,
                    };
                }
            }
        }
    }
}
