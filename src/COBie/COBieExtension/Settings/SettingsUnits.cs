/*
 * Stores the chosen linear, area, volume and currency units and an area measurement standard, and
 * raises property-change notifications as they change. Each unit group has an enum property plus
 * one bool property per enum value. Writing either form updates the single backing field and calls
 * NotifyChanges, which sets isDirty and raises events for every bool in that group. The standard
 * lives in the single field _standard. It is exposed both as an enum and as display text
 * translated by GetMeasurementDisplay, and AllowMeasurementOverride is derived from it. The two
 * popup properties query SharedData.puReader on every read.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
   public class SettingsUnits : SettingsBase
   {
      /// <summary>
      /// Default is listed first in each unit enum, so its value is 0. The backing fields below are
      /// never initialised, so a new instance starts at Default in every unit group and at
      /// RevitDefault for the standard.
      /// </summary>
      public enum LinearUnit { Default, Inch, Foot, mm, meter, };
      public enum AreaUnit { Default, SqFt, SqMi, SqMeter, SqKM };
      public enum VolumeUnit { Default, CubicFeet, CubicMeter };
      public enum CurrencyUnit { Default, Dollar, Euro, Pound };
      /// <summary>
      /// The members take implicit values 0 to 10, and Enum.GetValues returns them sorted by value.
      /// Declared order is therefore the order in which MeasurementOptions lists the display
      /// strings.
      /// </summary>
      public enum MeasurementStandards
      {
         RevitDefault,
         ASTM,
         BOMAGross,
         BOMAIndustrial,
         BOMAMixed,
         BOMAmuResidential,
         BOMAOffice,
         BOMARetail,
         GWCAR,
         IFMA,
         Other
      };

      private enum ChangeType { Linear, Area, Volume, Currency };
      private LinearUnit _lin;
      private AreaUnit _area;
      private VolumeUnit _vol;
      private CurrencyUnit _cur;
      private MeasurementStandards _standard;

      public LinearUnit Linear
      {
         get
         {
            return _lin;
         }
         set
         {
            // Because of the equality guard, assigning the current value raises nothing and leaves
            // isDirty untouched. The Area, Volume and Currency setters behave the same way.
            if (_lin != value)
            {
               _lin = value;
               NotifyChanges(ChangeType.Linear);
            }
         }
      }

      public AreaUnit Area
      {
         get
         {
            return _area;
         }
         set
         {
            if (_area != value)
            {
               _area = value;
               NotifyChanges(ChangeType.Area);
            }
         }
      }

      public VolumeUnit Volume
      {
         get
         {
            return _vol;
         }
         set
         {
            if (_vol != value)
            {
               _vol = value;
               NotifyChanges(ChangeType.Volume);
            }
         }
      }

      public CurrencyUnit Currency
      {
         get
         {
            return _cur;
         }
         set
         {
            if (_cur != value)
            {
               _cur = value;
               NotifyChanges(ChangeType.Currency);
            }
         }
      }

      /// <summary>
      /// Setting true routes through Linear and then calls NotifyChanges again. Example: with
      /// Linear at Foot, LinearDefault = true changes the field and raises the five Linear flags
      /// twice. With Linear already Default, the Linear setter does nothing, but the explicit call
      /// still sets isDirty and raises the flags once. Setting false is ignored, so the field moves
      /// only when another flag is set true.
      /// </summary>
      public bool LinearDefault
      {
         get
         {
            return Linear == LinearUnit.Default;
         }
         set
         {
            if (value)
            {
               Linear = LinearUnit.Default;
               NotifyChanges(ChangeType.Linear);
            }
         }
      }

      public bool LinearInch
      {
         get
         {
            return Linear == LinearUnit.Inch;
         }
         set
         {
            if (value)
            {
               Linear = LinearUnit.Inch;
               NotifyChanges(ChangeType.Linear);
            }
         }
      }

      public bool LinearFoot
      {
         get
         {
            return Linear == LinearUnit.Foot;
         }
         set
         {
            if (value)
            {
               Linear = LinearUnit.Foot;
               NotifyChanges(ChangeType.Linear);
            }
         }
      }

      public bool LinearMM
      {
         get
         {
            return Linear == LinearUnit.mm;
         }
         set
         {
            if (value)
            {
               Linear = LinearUnit.mm;
               NotifyChanges(ChangeType.Linear);
            }
         }
      }

      public bool LinearMeter
      {
         get
         {
            return Linear == LinearUnit.meter;
         }
         set
         {
            if (value)
            {
               Linear = LinearUnit.meter;
               NotifyChanges(ChangeType.Linear);
            }
         }
      }

      public bool AreaDefault
      {
         get
         {
            return Area == AreaUnit.Default;
         }
         set
         {
            if (value)
            {
               Area = AreaUnit.Default;
               NotifyChanges(ChangeType.Area);
            }
         }
      }

      /// <summary>
      /// The bool names do not mirror the enum members: SqFt is AreaSF, CubicFeet is VolumeCF and
      /// CubicMeter is VolumeCM. NotifyChanges must list these exact property names, and renaming
      /// one without updating it leaves that flag unrefreshed.
      /// </summary>
      public bool AreaSF
      {
         get
         {
            return Area == AreaUnit.SqFt;
         }
         set
         {
            if (value)
            {
               Area = AreaUnit.SqFt;
               NotifyChanges(ChangeType.Area);
            }
         }
      }

      public bool AreaSqMiles
      {
         get
         {
            return Area == AreaUnit.SqMi;
         }
         set
         {
            if (value)
            {
               Area = AreaUnit.SqMi;
               NotifyChanges(ChangeType.Area);
            }
         }
      }

      public bool AreaSqMeter
      {
         get
         {
            return Area == AreaUnit.SqMeter;
         }
         set
         {
            if (value)
            {
               Area = AreaUnit.SqMeter;
               NotifyChanges(ChangeType.Area);
            }
         }
      }

      public bool AreaSqKM
      {
         get
         {
            return Area == AreaUnit.SqKM;
         }
         set
         {
            if (value)
            {
               Area = AreaUnit.SqKM;
               NotifyChanges(ChangeType.Area);
            }
         }
      }

      public bool VolumeDefault
      {
         get
         {
            return Volume == VolumeUnit.Default;
         }
         set
         {
            if (value)
            {
               Volume = VolumeUnit.Default;
               NotifyChanges(ChangeType.Volume);
            }
         }
      }

      public bool VolumeCF
      {
         get
         {
            return Volume == VolumeUnit.CubicFeet;
         }
         set
         {
            if (value)
            {
               Volume = VolumeUnit.CubicFeet;
               NotifyChanges(ChangeType.Volume);
            }
         }
      }

      public bool VolumeCM
      {
         get
         {
            return Volume == VolumeUnit.CubicMeter;
         }
         set
         {
            if (value)
            {
               Volume = VolumeUnit.CubicMeter;
               NotifyChanges(ChangeType.Volume);
            }
         }
      }

      public bool CurrencyDefault
      {
         get
         {
            return Currency == CurrencyUnit.Default;
         }
         set
         {
            if (value)
            {
               Currency = CurrencyUnit.Default;
               NotifyChanges(ChangeType.Currency);
            }
         }
      }

      public bool CurrencyDollar
      {
         get
         {
            return Currency == CurrencyUnit.Dollar;
         }
         set
         {
            if (value)
            {
               Currency = CurrencyUnit.Dollar;
               NotifyChanges(ChangeType.Currency);
            }
         }
      }

      public bool CurrencyEuro
      {
         get
         {
            return Currency == CurrencyUnit.Euro;
         }
         set
         {
            if (value)
            {
               Currency = CurrencyUnit.Euro;
               NotifyChanges(ChangeType.Currency);
            }
         }
      }

      public bool CurrencyPound
      {
         get
         {
            return Currency == CurrencyUnit.Pound;
         }
         set
         {
            if (value)
            {
               Currency = CurrencyUnit.Pound;
               NotifyChanges(ChangeType.Currency);
            }
         }
      }

      /// <summary>
      /// Changing the standard also changes the display text and whether the override field is
      /// enabled, so all three are raised together.
      /// </summary>
      public MeasurementStandards MeasurementStandard
      {
         get
         {
            return _standard;
         }
         set
         {
            // Notifications are raised here directly because NotifyChanges has no case for the
            // standard.
            if (_standard != value)
            {
               _standard = value;
               isDirty = true;
               OnPropertyChanged("MeasurementStandard");
               OnPropertyChanged("MeasurementStandardDisplay");
               OnPropertyChanged("AllowMeasurementOverride");
            }
         }
      }

      public string MeasurementStandardDisplay
      {
         get
         {
            return GetMeasurementDisplay(_standard);
         }
         // The text is mapped back by rendering every standard through GetMeasurementDisplay and
         // comparing exact strings. Text that matches no standard, including null, changes
         // nothing. Text for the current standard also changes nothing, because of the _standard
         // != ms test. The display strings are distinct, so at most one value matches. For
         // example, "Other" selects MeasurementStandards.Other, which makes
         // AllowMeasurementOverride true.
         set
         {
            foreach (MeasurementStandards ms in Enum.GetValues(typeof(MeasurementStandards)))
            {
               if (GetMeasurementDisplay(ms) == value && _standard != ms)
               {
                  _standard = ms;
                  isDirty = true;
                  OnPropertyChanged("MeasurementStandard");
                  OnPropertyChanged("MeasurementStandardDisplay");
                  OnPropertyChanged("AllowMeasurementOverride");
               }
            }
         }
      }

      /// <summary>
      /// A new list of 11 strings is built on every read, in enum order. These are exactly the
      /// strings the MeasurementStandardDisplay setter accepts, so any option chosen from this list
      /// maps back to a standard.
      /// </summary>
      public List<string> MeasurementOptions
      {
         get
         {
            return Enum.GetValues(typeof(MeasurementStandards)).Cast<MeasurementStandards>()
            .Select(x => GetMeasurementDisplay(x)).ToList();
         }
      }

      /// <summary>
      /// This property has no backing field. Its change event is raised only by the two standard
      /// setters, so code that writes _standard directly must raise it as well.
      /// </summary>
      public bool AllowMeasurementOverride
      {
         get
         {
            return _standard == MeasurementStandards.Other;
         }
      }

      /// <summary>
      /// The field starts as an empty string and nothing clears it when the standard moves away
      /// from Other. Earlier override text therefore survives switching to another standard and
      /// back.
      /// </summary>
      string _measureName = string.Empty;
      public string MeasurementOverride
      {
         get
         {
            return _measureName;
         }
         set
         {
            if (_measureName != value)
            {
               _measureName = value;
               isDirty = true;
               OnPropertyChanged("MeasurementOverride");
            }
         }
      }

      public PopupData puMeasureStandard
      {
         get
         {
            // The query re-runs on every read. FirstOrDefault returns null when no popup has page
            // "Units" and this field name, so callers must allow for null. Neither popup property
            // raises a change event.
            return SharedData.puReader.SettingPopups.Where(x => x.SettingPage == "Units"
               && x.SettingField == "Area Standard").FirstOrDefault();
         }
      }

      public PopupData puMeasureOverride
      {
         get
         {
            return SharedData.puReader.SettingPopups.Where(x => x.SettingPage == "Units"
               && x.SettingField == "Area Override").FirstOrDefault();
         }
      }

      /// <summary>
      /// This marks the settings dirty and raises every bool in the group, not just the ones that
      /// flipped. Example: moving Linear from Foot to mm changes LinearFoot and LinearMM, but all
      /// five are raised, so the old value need not be tracked. The enum property's own name, such
      /// as "Linear", is not raised here.
      /// </summary>
      private void NotifyChanges(ChangeType typ)
      {
         isDirty = true;

         switch (typ)
         {
            case ChangeType.Linear:
               OnPropertyChanged("LinearDefault");
               OnPropertyChanged("LinearInch");
               OnPropertyChanged("LinearFoot");
               OnPropertyChanged("LinearMM");
               OnPropertyChanged("LinearMeter");
               break;
            case ChangeType.Area:
               OnPropertyChanged("AreaDefault");
               OnPropertyChanged("AreaSF");
               OnPropertyChanged("AreaSqMiles");
               OnPropertyChanged("AreaSqMeter");
               OnPropertyChanged("AreaSqKM");
               break;
            case ChangeType.Volume:
               OnPropertyChanged("VolumeDefault");
               OnPropertyChanged("VolumeCF");
               OnPropertyChanged("VolumeCM");
               break;
            case ChangeType.Currency:
               OnPropertyChanged("CurrencyDefault");
               OnPropertyChanged("CurrencyDollar");
               OnPropertyChanged("CurrencyEuro");
               OnPropertyChanged("CurrencyPound");
               break;
         }
      }

      /// <summary>
      /// Every declared standard has its own case, so the default branch is reached only by a value
      /// cast from an integer outside 0 to 10. Such a value displays as "Other", and the display
      /// setter would read that text back as MeasurementStandards.Other.
      /// </summary>
      private string GetMeasurementDisplay(MeasurementStandards ms)
      {
         switch (ms)
         {
            case MeasurementStandards.RevitDefault:
               return "Revit Default Area Calculation Method";
            case MeasurementStandards.ASTM:
               return "ASTM E1836/E1836M - 09e1 Standard Practice for Building Floor Area Measurements for Facility Management";
            case MeasurementStandards.BOMAGross:
               return "BOMA: Gross Areas of a Building (ANSI/BOMA Z65.3 – 2009)";
            case MeasurementStandards.BOMAIndustrial:
               return "BOMA: Industrial Buildings (ANSI/BOMA Z65.2 – 2009)";
            case MeasurementStandards.BOMAMixed:
               return "BOMA: Mixed-Use Properties (ANSI/BOMA Z65.6 – 2012)";
            case MeasurementStandards.BOMAmuResidential:
               return "BOMA: Multi-Unit Residential Buildings (ANSI/BOMA Z65.4 – 2010)";
            case MeasurementStandards.BOMAOffice:
               return "BOMA: Office Buildings (ANSI/BOMA Z65.1 – 2010)";
            case MeasurementStandards.BOMARetail:
               return "BOMA: Retail Buildings (ANSI/BOMA Z65.5 – 2010)";
            case MeasurementStandards.GWCAR:
               return "GWCAR: Standard Method of Measurement";
            case MeasurementStandards.IFMA:
               return "IFMA E1836-08: Building Floor Area Measurements for Facility Management";
            case MeasurementStandards.Other:
               return "Other";
            default:
               return "Other";
         }
      }


   }
}
