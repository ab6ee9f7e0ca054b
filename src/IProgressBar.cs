/*
 * Contract for a progress display that takes a tracker and refreshes its bars, name and counts.
 */
namespace Simply.Conversion.Verification
{
	interface IProgressBar
	{
		void SetTracker(ProgressTracker tracker);
		void Show();
		void CloseProgress();
		
		void TrackerUpdateProgressBars();
		void TrackerUpdateProgressName();
		void TrackerUpdateCurrentCount();
		void TrackerUpdateMaxCount();

		void Update();
	}
}
