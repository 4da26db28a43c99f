/*
 * Reports which stage a read has reached. The state is fixed at construction.
 */
using System;

namespace DeployLib
{
    public class ReadProgress
    {
        public enum StateType
        {
            Started,
            Sending,
            Finished
        }

        public ReadProgress(StateType state)
        {
            State = state;
        }

        public StateType State { get; private set; }

        /// <summary>
        /// Counts the names of StateType, which is three with the current members.
        /// </summary>
        public static int GetTotalStateNumber()
        {
            return Enum.GetNames(typeof(StateType)).Length;
        }
    }
}
