/*
 * Exposes an input's coefficient and six thresholds to the UI in two forms: as stored, and scaled
 * by the coefficient (the "Kf" members). Each form is available as a nullable number for editing
 * and as display text. Reading a Kf value multiplies the stored value by the coefficient, and
 * writing one divides by it before storing. The constructor hooks one shared handler to the
 * Changed event of each property that exists, so any change re-raises notifications for all 24
 * threshold members. Dispose detaches that handler again. Derived classes can change the scaling
 * by overriding CalculatedCoefficient and CalculateValueWithoutCoefficient.
 */
using System;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels
{
	public abstract class BaseInputWithCenterAOIThresholdsViewModel : BaseInputWithCenterAOIViewModel, IDisposable
	{
		/// <summary>
		/// Runs after the base constructor, so Input is already available. Each of the seven
		/// properties may be null and is subscribed only when present. Every subscription uses the
		/// same handler, and that handler refreshes everything whichever property fired.
		/// </summary>
		public BaseInputWithCenterAOIThresholdsViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings) : base(input, currentMeterings)
		{
			if(Coefficient != null)
			{
				((IPropertyBaseEvents)Coefficient).Changed += ThresholdsWithCoefficient_Changed;
			}
			if(Threshold1 != null)
			{
				((IPropertyBaseEvents)Threshold1).Changed += ThresholdsWithCoefficient_Changed;
			}
			if(Threshold2 != null)
			{
				((IPropertyBaseEvents)Threshold2).Changed += ThresholdsWithCoefficient_Changed;
			}
			if(Threshold3 != null)
			{
				((IPropertyBaseEvents)Threshold3).Changed += ThresholdsWithCoefficient_Changed;
			}
			if(Threshold4 != null)
			{
				((IPropertyBaseEvents)Threshold4).Changed += ThresholdsWithCoefficient_Changed;
			}
			if(Threshold5 != null)
			{
				((IPropertyBaseEvents)Threshold5).Changed += ThresholdsWithCoefficient_Changed;
			}
			if(Threshold6 != null)
			{
				((IPropertyBaseEvents)Threshold6).Changed += ThresholdsWithCoefficient_Changed;
			}
		}

		/// <summary>
		/// Detaches the handler from the same seven properties with the same null checks, so the
		/// model's events stop holding a reference to this view model. Because it is declared new
		/// rather than override, a call through a base-typed reference reaches the base Dispose,
		/// not this one.
		/// </summary>
		public virtual new void Dispose()
		{
			if(Coefficient != null)
			{
				((IPropertyBaseEvents)Coefficient).Changed -= ThresholdsWithCoefficient_Changed;
			}
			if(Threshold1 != null)
			{
				((IPropertyBaseEvents)Threshold1).Changed -= ThresholdsWithCoefficient_Changed;
			}
			if(Threshold2 != null)
			{
				((IPropertyBaseEvents)Threshold2).Changed -= ThresholdsWithCoefficient_Changed;
			}
			if(Threshold3 != null)
			{
				((IPropertyBaseEvents)Threshold3).Changed -= ThresholdsWithCoefficient_Changed;
			}
			if(Threshold4 != null)
			{
				((IPropertyBaseEvents)Threshold4).Changed -= ThresholdsWithCoefficient_Changed;
			}
			if(Threshold5 != null)
			{
				((IPropertyBaseEvents)Threshold5).Changed -= ThresholdsWithCoefficient_Changed;
			}
			if(Threshold6 != null)
			{
				((IPropertyBaseEvents)Threshold6).Changed -= ThresholdsWithCoefficient_Changed;
			}
		}

		/// <summary>
		/// Scaled threshold as text. It is empty when the threshold is missing or unassigned; with
		/// a stored 25 and coefficient 2 it shows "50".
		/// </summary>
		public string Threshold1Kf
		{
			get
			{
				if(Threshold1KfValue == null || Threshold1KfValue.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold1KfValue.ToString();
			}
		}
		public string Threshold2Kf
		{
			get
			{
				if(Threshold2KfValue == null || Threshold2KfValue.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold2KfValue.ToString();
			}
		}
		public string Threshold3Kf
		{
			get
			{
				if(Threshold3KfValue == null || Threshold3KfValue.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold3KfValue.ToString();
			}
		}
		public string Threshold4Kf
		{
			get
			{
				if(Threshold4KfValue == null || Threshold4KfValue.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold4KfValue.ToString();
			}
		}
		public string Threshold5Kf
		{
			get
			{
				if(Threshold5KfValue == null || Threshold5KfValue.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold5KfValue.ToString();
			}
		}
		public string Threshold6Kf
		{
			get
			{
				if(Threshold6KfValue == null || Threshold6KfValue.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold6KfValue.ToString();
			}
		}

		/// <summary>
		/// Stored threshold as text, without the coefficient applied; empty when the threshold is
		/// missing or unassigned.
		/// </summary>
		public string Threshold1ValueUnit
		{
			get
			{
				if(Threshold1Value == null || Threshold1Value.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold1Value.ToString();
			}
		}
		public string Threshold2ValueUnit
		{
			get
			{
				if(Threshold2Value == null || Threshold2Value.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold2Value.ToString();
			}
		}
		public string Threshold3ValueUnit
		{
			get
			{
				if(Threshold3Value == null || Threshold3Value.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold3Value.ToString();
			}
		}
		public string Threshold4ValueUnit
		{
			get
			{
				if(Threshold4Value == null || Threshold4Value.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold4Value.ToString();
			}
		}
		public string Threshold5ValueUnit
		{
			get
			{
				if(Threshold5Value == null || Threshold5Value.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold5Value.ToString();
			}
		}
		public string Threshold6ValueUnit
		{
			get
			{
				if(Threshold6Value == null || Threshold6Value.HasValue == false)
				{
					return string.Empty;
				}
				return Threshold6Value.ToString();
			}
		}

		/// <summary>
		/// Scaled threshold for editing. The setter stores the unscaled value and notifies the
		/// matching text member by its string name.
		/// </summary>
		public double? Threshold1KfValue
		{
			get
			{
				return GetThresholdKf(Threshold1);
			}
			set
			{
				SetThresholdKf(Threshold1, value, "Threshold1Kf");
			}
		}
		public double? Threshold2KfValue
		{
			get
			{
				return GetThresholdKf(Threshold2);
			}
			set
			{
				SetThresholdKf(Threshold2, value, "Threshold2Kf");
			}
		}
		public double? Threshold3KfValue
		{
			get
			{
				return GetThresholdKf(Threshold3);
			}
			set
			{
				SetThresholdKf(Threshold3, value, "Threshold3Kf");
			}
		}
		public double? Threshold4KfValue
		{
			get
			{
				return GetThresholdKf(Threshold4);
			}
			set
			{
				SetThresholdKf(Threshold4, value, "Threshold4Kf");
			}
		}
		public double? Threshold5KfValue
		{
			get
			{
				return GetThresholdKf(Threshold5);
			}
			set
			{
				SetThresholdKf(Threshold5, value, "Threshold5Kf");
			}
		}
		public double? Threshold6KfValue
		{
			get
			{
				return GetThresholdKf(Threshold6);
			}
			set
			{
				SetThresholdKf(Threshold6, value, "Threshold6Kf");
			}
		}

		/// <summary>
		/// Stored threshold for editing, without scaling. The setter notifies the matching
		/// ValueUnit text member by name.
		/// </summary>
		public double? Threshold1Value
		{
			get
			{
				return GetThresholdValue(Threshold1);
			}
			set
			{
				SetThresholdValue(Threshold1, value, "Threshold1ValueUnit");
			}
		}
		public double? Threshold2Value
		{
			get
			{
				return GetThresholdValue(Threshold2);
			}
			set
			{
				SetThresholdValue(Threshold2, value, "Threshold2ValueUnit");
			}
		}
		public double? Threshold3Value
		{
			get
			{
				return GetThresholdValue(Threshold3);
			}
			set
			{
				SetThresholdValue(Threshold3, value, "Threshold3ValueUnit");
			}
		}
		public double? Threshold4Value
		{
			get
			{
				return GetThresholdValue(Threshold4);
			}
			set
			{
				SetThresholdValue(Threshold4, value, "Threshold4ValueUnit");
			}
		}
		public double? Threshold5Value
		{
			get
			{
				return GetThresholdValue(Threshold5);
			}
			set
			{
				SetThresholdValue(Threshold5, value, "Threshold5ValueUnit");
			}
		}
		public double? Threshold6Value
		{
			get
			{
				return GetThresholdValue(Threshold6);
			}
			set
			{
				SetThresholdValue(Threshold6, value, "Threshold6ValueUnit");
			}
		}

		/// <summary>
		/// Read from Input.Properties on every access rather than cached, and may be null; the
		/// getters and the constructor check for that before use.
		/// </summary>
		public IPropertyBase Coefficient
		{
			get
			{
				return Input.Properties.Coefficient;
			}
		}
		public IPropertyBase Threshold1
		{
			get
			{
				return Input.Properties.Threshold1;
			}
		}
		public IPropertyBase Threshold2
		{
			get
			{
				return Input.Properties.Threshold2;
			}
		}
		public IPropertyBase Threshold3
		{
			get
			{
				return Input.Properties.Threshold3;
			}
		}
		public IPropertyBase Threshold4
		{
			get
			{
				return Input.Properties.Threshold4;
			}
		}
		public IPropertyBase Threshold5
		{
			get
			{
				return Input.Properties.Threshold5;
			}
		}
		public IPropertyBase Threshold6
		{
			get
			{
				return Input.Properties.Threshold6;
			}
		}

		/// <summary>
		/// Returns null when there is no coefficient property; otherwise it returns the value from
		/// Get(0.0D). Unlike the thresholds, it does not check Assigned. A null result makes the Kf
		/// members show the stored value unscaled, and makes Kf edits get dropped.
		/// </summary>
		protected virtual double? CalculatedCoefficient()
		{
			if(Coefficient == null)
			{
				return null;
			}
			return Coefficient.Get(0.0D);
		}
		/// <summary>
		/// Turns a scaled value back into a stored one: 50 with coefficient 2 gives 25. A zero
		/// coefficient leaves the value unchanged, so 50 stays 50, which avoids dividing by zero.
		/// </summary>
		protected virtual double CalculateValueWithoutCoefficient(double val, double coefficient)
		{
			var value = val;
			if(coefficient != 0)
			{
				value /= coefficient;
			}
			return value;
		}

		/// <summary>
		/// A missing or unassigned property yields null, which the text members show as an empty
		/// string.
		/// </summary>
		private double? GetThresholdValue(IPropertyBase thresholdProperty)
		{
			if(thresholdProperty == null || thresholdProperty.Assigned == false)
			{
				return null;
			}

			return thresholdProperty.Get(0.0D);
		}
		/// <summary>
		/// A null value is passed on to Set as null. Only the named text member is notified here;
		/// the numeric and Kf members refresh through the Changed handler if the property raises
		/// it.
		/// </summary>
		private void SetThresholdValue(IPropertyBase thresholdProperty, double? value, string nameProperty)
		{
			if(value == null || value.HasValue == false)
			{
				thresholdProperty.Set(null);
			}
			else
			{
				thresholdProperty.Set(value.Value);
			}

			RaisePropertyChanged(nameProperty);
		}

		/// <summary>
		/// Example: stored 25 with coefficient 2 gives 50. With no coefficient it gives 25, and
		/// with coefficient 0 it gives 0.
		/// </summary>
		private double? GetThresholdKf(IPropertyBase thresholdProperty)
		{
			if(thresholdProperty == null || thresholdProperty.Assigned == false)
			{
				return null;
			}

			var value = thresholdProperty.Get(0.0D);
			var calculatedCoefficient = CalculatedCoefficient();
			return calculatedCoefficient == null ? value : calculatedCoefficient * value;
		}
		/// <summary>
		/// A null value is written through at once, whatever the coefficient. Otherwise the value
		/// is divided by the coefficient before storing: 50 with coefficient 2 stores 25.
		/// </summary>
		private void SetThresholdKf(IPropertyBase thresholdProperty, double? value, string nameProperty)
		{
			if(value == null || value.HasValue == false)
			{
				thresholdProperty.Set(null);
				RaisePropertyChanged(nameProperty);
				return;
			}
			// Without a coefficient the method returns without writing or notifying, so the edit
			// is discarded and the property keeps its old value.
			var coefficient = CalculatedCoefficient();
			if(coefficient == null || coefficient.HasValue == false)
			{
				return;
			}

			thresholdProperty.Set(CalculateValueWithoutCoefficient(value.Value, coefficient.Value));

			RaisePropertyChanged(nameProperty);
		}

		/// <summary>
		/// Notifies all 24 numeric and text threshold members. A coefficient change alters every Kf
		/// value at once, so individual notifications would not be enough. It is protected so
		/// derived classes can trigger the same refresh.
		/// </summary>
		protected void RefreshThresholds()
		{
			RaisePropertyChanged(() => Threshold1Kf);
			RaisePropertyChanged(() => Threshold1KfValue);
			RaisePropertyChanged(() => Threshold2Kf);
			RaisePropertyChanged(() => Threshold2KfValue);
			RaisePropertyChanged(() => Threshold3Kf);
			RaisePropertyChanged(() => Threshold3KfValue);
			RaisePropertyChanged(() => Threshold4Kf);
			RaisePropertyChanged(() => Threshold4KfValue);
			RaisePropertyChanged(() => Threshold5Kf);
			RaisePropertyChanged(() => Threshold5KfValue);
			RaisePropertyChanged(() => Threshold6Kf);
			RaisePropertyChanged(() => Threshold6KfValue);

			RaisePropertyChanged(() => Threshold1Value);
			RaisePropertyChanged(() => Threshold1ValueUnit);
			RaisePropertyChanged(() => Threshold2Value);
			RaisePropertyChanged(() => Threshold2ValueUnit);
			RaisePropertyChanged(() => Threshold3Value);
			RaisePropertyChanged(() => Threshold3ValueUnit);
			RaisePropertyChanged(() => Threshold4Value);
			RaisePropertyChanged(() => Threshold4ValueUnit);
			RaisePropertyChanged(() => Threshold5Value);
			RaisePropertyChanged(() => Threshold5ValueUnit);
			RaisePropertyChanged(() => Threshold6Value);
			RaisePropertyChanged(() => Threshold6ValueUnit);
		}

		/// <summary>
		/// Shared by the coefficient and all six thresholds; it ignores the sender and event data
		/// and always refreshes everything.
		/// </summary>
		private void ThresholdsWithCoefficient_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			RefreshThresholds();
		}
	}
}
