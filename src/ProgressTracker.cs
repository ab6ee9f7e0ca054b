using System.Collections.Generic;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// This class tracks the current progress, operation in progress, the
    /// verification sub-task, and total progress. If a progress tracking
    /// dialog is attached any changes to the states are signaled to the dialog.
    /// </summary>
    /// <remarks>
    /// There is only a single visible progress bar, but progress is tracked should to
    /// a higher detail (for example, the progress for a verification task could consist
    /// of several checks and repairs to perform). The Name attribute is the progress name
    /// currently being tracked or performed, and the current and target count are updated
    /// to reflect the work done.
    /// </remarks>
    internal class ProgressTracker
    {
        /// <summary>
        /// This struct contains the progress state information
        /// </summary>
        private struct ProgressInfo
        {
            public string m_name;
            public int m_maxCount;
            public int m_currentCount;
            public bool m_allowCancel;
            public bool m_isCanceled;
        }

        /// <summary>
        /// Stores a stack of progress state information, since this simulates
        /// multiple levels of progress.
        /// </summary>
        private Stack<ProgressInfo> m_progressList;
        /// <summary>
        /// Specified a progressBar dialogBox to update when state info changes
        /// </summary>
        private IProgressBar m_progressBar;

        /// <summary>
        /// Gets a reference to a IProgressBar interface with updates as they
        /// are needed.
        /// </summary>
        public IProgressBar ProgressBar
        {
            get
            {
                return m_progressBar;
            }
        }

        /// <summary>
        /// Gets the current number of levels of progress information
        /// stored
        /// </summary>
        public int ProgressLevels
        {
            get
            {
                return m_progressList.Count;
            }
        }

        /// <summary>
        /// Gets the current progress name
        /// </summary>
        public string Name
        {
            get
            {
                if (m_progressList.Count > 0)
                    return m_progressList.Peek().m_name;
                return "";
            }
        }

        /// <summary>
        /// Gets the current maximum progress count for the top level
        /// </summary>
        public int MaxCount
        {
            get
            {
                if (m_progressList.Count > 0)
                    return m_progressList.Peek().m_maxCount;
                // Without any progress level, -1 is returned so callers can tell "no level" apart
                // from a real count of zero.
                return -1;
            }
        }

        /// <summary>
        /// Gets the current count for the top level
        /// </summary>
        public int CurrentCount
        {
            get
            {
                if (m_progressList.Count > 0)
                    return m_progressList.Peek().m_currentCount;
                return -1;
            }
        }

        /// <summary>
        /// Returns false if the current top level of this progress operation
        /// cannot be cancelled, true otherwise.
        /// </summary>
        public bool AllowCancel
        {
            get
            {
                if (m_progressList.Count > 0)
                    return m_progressList.Peek().m_allowCancel;
                return false;
            }
        }

        /// <summary>
        /// Signals whether the progress operation has been cancelled or
        /// not.
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                if (m_progressList.Count > 0)
                    return m_progressList.Peek().m_isCanceled;
                return false;
            }
        }

        /// <summary>
        /// Constructs a ProgressTracker without an attached dialog.
        /// </summary>
        public ProgressTracker()
        {
            m_progressList = new Stack<ProgressInfo>();
            m_progressBar = null;
        }

        /// <summary>
        /// Attaches the dialog box to the progress operation.
        /// </summary>
        /// <param name="progressBar">The progress dialog box to attach
        /// to the progress tracker</param>
        /// <returns>Returns if the attach operation succeeded or not.</returns>
        /// <remarks>
        /// Further attachments of other progressBar objects after the first
        /// will fail to attach and return false if they do.
        /// </remarks>
        public bool AttachDialog(IProgressBar progressBar)
        {
            // Only the first dialog attached is kept. A dialog cannot be detached or replaced
            // later.
            if (m_progressBar != null)
                return false;

            m_progressBar = progressBar;
            // The dialog is given a link back to this tracker so it can read Name, MaxCount and
            // CurrentCount when it redraws.
            m_progressBar.SetTracker(this);

            return true;
        }

        /// <summary>
        /// Starts a progress tracking operation
        /// </summary>
        public void StartProgress()
        {
            if (m_progressBar != null)
                m_progressBar.Show();
        }

        /// <summary>
        /// Ends the progress tracking operation.
        /// </summary>
        public void EndProgress()
        {
            if (m_progressBar != null)
                m_progressBar.CloseProgress();
        }

        /// <summary>
        /// Adds bars to track progress information.
        /// </summary>
        /// <param name="name">The name of the bars, which is the name
        /// of the bars</param>
        /// <param name="maxCount">The maximum value of this bar</param>
        /// <param name="allowCancel">Whether the bar can be canceled.</param>
        /// <returns>The current number of progress levels tracked.</returns>
        public int AddProgress(string name, int maxCount, bool allowCancel)
        {
            ProgressInfo info;
            info.m_name = name;
            info.m_maxCount = maxCount;
            info.m_currentCount = 0;
            info.m_allowCancel = allowCancel;
            info.m_isCanceled = false;

            m_progressList.Push(info);

            if (m_progressBar != null)
                m_progressBar.TrackerUpdateProgressBars();

            return m_progressList.Count;
        }

        /// <summary>
        /// This method allows the name of the progress to be updated to reflect the
        /// actions of the operation.
        /// </summary>
        /// <param name="name">The operation name to use</param>
        /// <returns>Whether there are any progress levels or not</returns>
        public bool UpdateProgressName(string name)
        {
            if (m_progressList.Count == 0)
                return false;

            // Stack<T> of a struct hands back a copy, so the top entry is popped, changed and
            // pushed again. Changing a Peek() result would be lost.
            ProgressInfo info = m_progressList.Pop();
            info.m_name = string.Copy(name);
            m_progressList.Push(info);

            if (m_progressBar != null)
                m_progressBar.TrackerUpdateProgressName();

            // Force synchronization with Windows events
            if (m_progressBar != null)
                m_progressBar.Update();

            return true;
        }

        /// <summary>
        /// This method updates the amount of progress for the current progress
        /// level.
        /// </summary>
        /// <param name="incCount">The amount the current level should be increased by</param>
        /// <returns>Returns the number of remaining progress units for the current level,
        /// or negative numbers if there are stack problems, or the operation is canceled.
        /// If any value less than zero is returned, the progress tracking is terminated
        /// immediately to the best of the engine's ability.</returns>
        public int UpdateProgress(int incCount)
        {
            if (m_progressList.Count == 0)
                return -2;

            ProgressInfo info = m_progressList.Pop();
            if (info.m_isCanceled)
            {
                m_progressList.Push(info);
                return -1;
            }
            // The count is clamped at the maximum. For example, current 8 and max 10 with an
            // increment of 5 gives 10, and 0 is returned.
            if (info.m_currentCount + incCount > info.m_maxCount)
                incCount = info.m_maxCount - info.m_currentCount;
            info.m_currentCount += incCount;
            m_progressList.Push(info);

            if (m_progressBar != null)
                m_progressBar.TrackerUpdateCurrentCount();

            // Force synchronization with Windows events
            if (m_progressBar != null)
                m_progressBar.Update();

            // A negative incCount is not rejected, so the count can go below zero.
            return info.m_maxCount - info.m_currentCount;
        }

        /// <summary>
        /// This method decreases the maximum progress count for the current progress
        /// level.
        /// </summary>
        /// <param name="decMaxCount">The amount the maximum count of the current level
        /// should be decreased by</param>
        /// <returns>Returns the number of remaining progress units for the current level,
        /// or negative numbers if there are stack problems, or the operation is canceled.
        /// If any value less than zero is returned, the progress tracking is terminated
        /// immediately to the best of the engine's ability.</returns>
        public int UpdateProgressMax(int decMaxCount)
        {
            if (m_progressList.Count == 0)
                return -2;

            ProgressInfo info = m_progressList.Pop();
            if (info.m_isCanceled)
            {
                m_progressList.Push(info);
                return -1;
            }
            info.m_maxCount -= decMaxCount;
            // When the maximum shrinks below the count, the count is cut down to match. For
            // example, current 7 and max 10 reduced by 5 gives 5/5.
            if (info.m_currentCount > info.m_maxCount)
                info.m_currentCount = info.m_maxCount;
            m_progressList.Push(info);

            if (m_progressBar != null)
                m_progressBar.TrackerUpdateMaxCount();

            return info.m_maxCount - info.m_currentCount;
        }

        /// <summary>
        /// This method cancels the progress operation.
        /// </summary>
        /// <returns>The status of the progress operation, whether IsCanceled is true.
        /// True if the operation was canceled, false if there are no more progress
        /// levels, or if the level did not cover for cancel access.</returns>
        public bool CancelProgress()
        {
            if (m_progressList.Count == 0)
                return false;

            ProgressInfo info = m_progressList.Pop();
            // Only a level created with allowCancel can be canceled. Otherwise this returns false
            // and nothing changes.
            if (info.m_allowCancel)
            {
                info.m_isCanceled = true;
                // Canceling closes the dialog right away, but the level stays on the stack.
                // UpdateProgress then returns -1 until RemoveProgress pops it.
                EndProgress();
            }
            m_progressList.Push(info);

            return info.m_isCanceled;
        }

        /// <summary>
        /// This method removes the current level of the progress operation.
        /// </summary>
        /// <returns>The number of remaining progress levels, or -1 if there
        /// was no level to remove.</returns>
        public int RemoveProgress()
        {
            if (m_progressList.Count == 0)
                return -1;

            // Each AddProgress must be matched by one RemoveProgress, or later updates go to the
            // wrong level.
            m_progressList.Pop();

            if (m_progressBar != null)
                m_progressBar.TrackerUpdateProgressBars();

            return m_progressList.Count;
        }
    }
}
