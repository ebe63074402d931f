/*
 * Base class for page view models, exposing an observable busy flag and overridable
 * view-appearance hooks.
 */
using GUI.Utilities;

namespace JustTranslate.Core.Mvvm {
	/// <summary>
	///     ModelViewModel of a page.
	/// </summary>
	public abstract class AbstractViewModel : ObservableObject {

		private bool m_isBusy;

		public AbstractViewModel() {
			m_isBusy = false;
		}

		public bool IsBusy {
			get => m_isBusy;
			set => SetProperty(ref m_isBusy, value);
		}

		/// <summary>
		/// Empty by default, so subclasses override only the hooks they need.
		/// </summary>
		public virtual void OnViewAppearing() { }

		public virtual void OnViewDisappearing() { }
	}
}
