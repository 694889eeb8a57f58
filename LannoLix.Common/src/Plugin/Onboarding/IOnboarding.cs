/*
 * Declares paging through onboarding pages by position, or straight to the first or last page.
 * Per-item calls check a task's status, perform the task, or show its dialog, and each returns
 * Task<bool>.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.Onboarding
{
   public interface IOnboarding
   {
      void OnDone();
      bool ShowLogo();
      bool ShowLogoAnimation();
      void GoToPage(int position, bool animate, ScrollToPosition scrollPosition);
      void GoToFirstPage();
      void GoToLastPage(bool skipRequiredPages);
      Task<bool> CheckOnboardingTaskStatusAsync(OnboardingItem item);
      Task<bool> DoOnboardingTaskAsync(OnboardingItem item, bool showRationalDialog);
      Task<bool> ShowOnboardingTaskDialogAsync(OnboardingItem item, bool cancelable = false);
   }
}
