namespace TorveRa.Tasks {
    public enum SyverioTIMStatus {
        Active,
        Inactive
    }

    /// <summary>
    /// Tells whether a task acts on an ongoing state or fires once per user action.
    /// </summary>
    public enum SelectionType {
        persistent, //at least equal to pick classes act on values //Impulses act on single user actions rather than ongoing states.
        impulse //atomic operation - one time execution
    }

    public interface IMDSK_TASK {
        int UserID {
            get; set;
        }

        SelectionType selectiontype {
            get; set;
        }

        SyverioTIMStatus Status {
            get; set;
        }

        /// <summary>
        /// Called with the current input condition for tasks driven by a boolean.
        /// </summary>
        void ElaborateInput(bool condition);

        bool PreconditionsMet();
    }

    /// <summary>
    /// Counterpart of IMDSK_TASK for tasks driven by a continuous value instead of a boolean.
    /// </summary>
    public interface IMDSK_SLIDERTASK {
        int UserID {
            get; set;
        }

        SyverioTIMStatus Status {
            get; set;
        }

        void ElaborateInput(double input);

        bool PreconditionsMet();
    }
}
