/*
 * Defines a lookless control that carries a media item's status flags, an optional on-site flag
 * and two images as dependency properties, so a theme template can bind to them and show or hide
 * its parts. The companion static class supplies the resource keys under which that template finds
 * its visibility converters. The control holds no logic of its own: callers set the properties and
 * the template does all presentation.
 */
namespace VelnoLin.Fundamentals.UI.Controls {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using Common;
#pragma warning disable 1591
	// ReSharper disable once InconsistentNaming
	public class MediaItemPresenter : Control {
		/// <summary>
		/// Each property is registered through the shared helper with a lambda that picks the
		/// matching CLR wrapper below. The wrappers only forward to GetValue and SetValue, so
		/// bindings and styles that set a property go around them.
		/// </summary>
		public static readonly DependencyProperty IsLockedProperty = DependencyPropertyUtil.Register<bool, MediaItemPresenter>(e => e.IsLocked);
		public static readonly DependencyProperty IsDeletedProperty = DependencyPropertyUtil.Register<bool, MediaItemPresenter>(e => e.IsDeleted);
		public static readonly DependencyProperty IsHiddenProperty = DependencyPropertyUtil.Register<bool, MediaItemPresenter>(e => e.IsHidden);
		public static readonly DependencyProperty IsOutsourcedProperty = DependencyPropertyUtil.Register<bool, MediaItemPresenter>(e => e.IsOutsourced);
		public static readonly DependencyProperty HasDiagnosisProperty = DependencyPropertyUtil.Register<bool, MediaItemPresenter>(e => e.HasDiagnosis);
		/// <summary>
		/// This is the only nullable flag, so null is a third state apart from false, and a
		/// separate nullable converter key is provided for it.
		/// </summary>
		public static readonly DependencyProperty WasCreatedOnSiteProperty = DependencyPropertyUtil.Register<bool?, MediaItemPresenter>(e => e.WasCreatedOnSite);
		public static readonly DependencyProperty PreviewImageProperty = DependencyPropertyUtil.Register<ImageSource, MediaItemPresenter>(e => e.PreviewImage);
		public static readonly DependencyProperty IconProperty = DependencyPropertyUtil.Register<ImageSource, MediaItemPresenter>(e => e.Icon);

		/// <summary>
		/// Points DefaultStyleKey at this type so WPF takes the control's look from the theme style
		/// keyed by MediaItemPresenter. Without it the control has no template and renders nothing.
		/// </summary>
		static MediaItemPresenter() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MediaItemPresenter),
				new FrameworkPropertyMetadata(typeof(MediaItemPresenter)));
		}
		public bool IsOutsourced {
			get => (bool)GetValue(IsOutsourcedProperty);
			set => SetValue(IsOutsourcedProperty, value);
		}

		public bool IsDeleted {
			get => (bool)GetValue(IsDeletedProperty);
			set => SetValue(IsDeletedProperty, value);
		}

		public bool IsHidden {
			get => (bool)GetValue(IsHiddenProperty);
			set => SetValue(IsHiddenProperty, value);
		}

		public bool IsLocked {
			get => (bool)GetValue(IsLockedProperty);
			set => SetValue(IsLockedProperty, value);
		}

		public bool HasDiagnosis {
			get => (bool)GetValue(HasDiagnosisProperty);
			set => SetValue(HasDiagnosisProperty, value);
		}

		public bool? WasCreatedOnSite {
			get => (bool?)GetValue(WasCreatedOnSiteProperty);
			set => SetValue(WasCreatedOnSiteProperty, value);
		}

		public ImageSource PreviewImage {
			get => (ImageSource)GetValue(PreviewImageProperty);
			set => SetValue(PreviewImageProperty, value);
		}

		public ImageSource Icon {
			get => (ImageSource)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}
	}

	// ReSharper restore InconsistentNaming
	public static class MediaItemPresenterResourceKeys {
		/// <summary>
		/// Every key pairs this type with a fresh object as its id, and such an id equals only
		/// itself. Each key is therefore unique, and XAML must reference these static fields rather
		/// than build an equal key.
		/// </summary>
		public static readonly ComponentResourceKey BooleanToVisibilityConverterKey =
			new ComponentResourceKey(typeof(MediaItemPresenterResourceKeys), new object());

		public static readonly ComponentResourceKey BooleanToVisibilityHiddenConverterKey =
			new ComponentResourceKey(typeof(MediaItemPresenterResourceKeys), new object());

		public static readonly ComponentResourceKey NullableBoolToVisiblityHiddenConverter =
			new ComponentResourceKey(typeof(MediaItemPresenterResourceKeys), new object());

		public static readonly ComponentResourceKey WasCreatedOnSiteConverterKey =
			new ComponentResourceKey(typeof(MediaItemPresenterResourceKeys), new object());
	}

}
