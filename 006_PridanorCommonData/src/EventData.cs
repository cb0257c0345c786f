using System;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// An event entered on a receiver (carbs, insulin, exercise, health), as held for display and reports.
    /// </summary>
    public class EventData
    {
        /// <summary>
        /// The kinds of event: the plain names are those of the older receivers' records, the Event* names
        /// those of the newer receivers' records.
        /// </summary>
        public enum EventType
        {
            Other = 0,
            Carbs,
            Insulin,
            Exercise,
            Light,
            Medium,
            Health,
            Illness,
            Sick,
            Stress,
            Ketones,

            EventCarbs,
            EventInsulin,
            EventExercise,
            EventExerciseMedium,
            EventExerciseHeavy,
            EventHealthIllness,
            EventHealthStress,
            EventHealthHighSymptoms,
            EventHealthLowSymptoms,
            EventHealthCycle,
            EventHealthAlcohol,
        }

        public Guid DeviceId { get; set; }

        public uint RecordNumber { get; set; }

        public DateTime InternalTime { get; set; }

        public DateTime DisplayTime { get; set; }

        public DateTime EventTime { get; set; }

        public EventType TypeOfEvent { get; set; }

        /// <summary>
        /// Grams of carbs, hundredths of insulin units or minutes of exercise, by the kind of event.
        /// </summary>
        public int Value { get; set; }
    }
}
