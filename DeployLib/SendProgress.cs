using System;

namespace DeployLib
{
    /// <summary>
    /// This class represents a state of Send call back.
    /// </summary>
    public class SendProgress
    {
        /// <summary>
        /// Values are listed in the order Execute reports them. Sending and Finished may never be
        /// reported when the send stops early.
        /// </summary>
        public enum StateType
        {
            /// <summary>
            /// Send process is started.
            /// </summary>
            Started,
            /// <summary>
            /// Send process is progressing.
            /// </summary>
            Sending,
            /// <summary>
            /// Send process is finished.
            /// </summary>
            Finished
        }

        public SendProgress(StateType state)
        {
            this.State = state;
        }

        /// <summary>
        /// Gets or sets a state of Send call back.
        /// </summary>
        public StateType State { get; private set; }

        /// <summary>
        /// Gets total count of Send state.
        /// </summary>
        public static int GetTotalStateNumber()
        {
            // Counts the enum's members, so it is 3 with Started, Sending and Finished. Adding a
            // member raises it.
            return Enum.GetNames(typeof(StateType)).Length;
        }
    }
}
