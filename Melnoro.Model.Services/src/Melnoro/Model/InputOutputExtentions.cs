/*
 * Builds display titles and a measurement group for InputOutput objects, with no shared state
 * between calls. Title and GroupType run the object's runtime type through chains of type checks
 * and return at the first match. ShortTitle instead switches on the pin type that GetToi reports.
 * When nothing matches, Title and ShortTitle fall back to the same trimmed class name.
 */
using System;
using Melnoro.IKPBasis;
using Melnoro.Logic.KP.Measurements;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings.Properties;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model
{
    /// <summary>
    /// Расширения объекта InputOutputв
    /// </summary>
    public static class InputOutputExtentions
    {
        /// <summary>
        /// Имя T для объекта
        /// </summary>
        public static string Title(this InputOutput inputOutput)
        {
            // Null gives an empty title, so callers can bind this without a check.
            if (inputOutput == null)
                return string.Empty;
            // Order matters where types derive from one another: the first match wins, so a more
            // specific type must be tested before its base.
            if (inputOutput is InputTS_CTS)
                return Resources.UspdInputTsCts;
            // InputTS_MP and InputTS_CP2 share one title, and GroupType also puts both of them in
            // TS.
            if (inputOutput is InputTS_MP || inputOutput is InputTS_CP2)
                return Resources.InputTsMP;
            if (inputOutput is InputTSTII_USPD)
                return Resources.UspdInputTs;
            if (inputOutput is IuAnalogInput)
                return Resources.IuAnalogInput;
            if (inputOutput is DevState)
                return Resources.DevState;
            if (inputOutput is ModInputTIT)
                return Resources.ModInputTit;
            if (inputOutput is ModInputTS)
                return Resources.ModInputTs;
            if (inputOutput is ModInputDTS)
                return Resources.ModInputTs3;
            if (inputOutput is ModOutputTU)
                return Resources.ModOutputTu;
            // IOutputDtu is tested only after ModOutputTU, so an object matching both gets the
            // ModOutputTu title; in GroupType it lands in TU or CmdTU rather than DTU for the same
            // reason.
            if (inputOutput is IOutputDtu)
                return Resources.ModOutputTu3;
            if (inputOutput is SubInputTI)
                return Resources.SubInputTi;
            if (inputOutput is SubInputTII)
                return Resources.SubInputTii;
            if (inputOutput is SubInputTIT)
                return Resources.SubInputTit;
            if (inputOutput is SubInputTS2)
                return Resources.SubInputTs2;
            if (inputOutput is SubInputTS3)
                return Resources.SubInputTs3;
            if (inputOutput is SubOutputTU)
                return Resources.SubOutputTu;
            // SubStateTU and ModStateTU share one title, just as GroupType puts both in StateTU.
            if (inputOutput is SubStateTU || inputOutput is ModStateTU)
                return Resources.SubStateTu;
            if (inputOutput is IuDiscreteInput)
                return Resources.IuDiscreteInputs;
            if (inputOutput is IuOutputTU)
                return Resources.IuOutputTu;
            if (inputOutput is IuState)
                return Resources.IuState;
            // With no known type, falls back to the bare class name: "A.B.InputX" becomes
            // "InputX".
            string res = inputOutput.GetType().ToString();
            // A nested type keeps its "Outer+Inner" form here, because Type.ToString joins nested
            // names with a plus sign, not a dot.
            int pos = res.LastIndexOf('.');
            // With no dot, pos is -1 and the whole string is kept unchanged.
            if (pos > 0)
                res = res.Substring(pos + 1, res.Length - pos - 1);
            return res;
        }
        /// <summary>
        /// Maps an input or output to its measurement group; null and unlisted types give None.
        /// </summary>
        public static Logic.KP.Groups.GMeasurement GroupType(this InputOutput inputOutput, bool isCommand = false)
        {
            // Null returns the same Undefined value as an unmatched type at the end.
            if (inputOutput == null)
                return Logic.KP.Groups.GMeasurement.Undefined;

            // Each check returns at once, so a type listed in two checks always gets the group of
            // the earlier one; TIT gathers types from several families, such as the Iu, Mod, Sub
            // and KPR ones.
            if (inputOutput is IuAnalogInput || inputOutput is ModInputTIT || inputOutput is SubInputTIT ||
                inputOutput is IuEnergyOutput || inputOutput is InputTIT_KPR || inputOutput is InputTITNumbered_KPR
                || inputOutput is InputMeasurement_TIT || inputOutput is IOControllerTIT)
                return Logic.KP.Groups.GMeasurement.TIT;
            // IuIODefEnergy is tested before IuIODefCommon in the State check below, so an object
            // matching both becomes Energy.
            if (inputOutput is IuIODefEnergy)
                return Logic.KP.Groups.GMeasurement.Energy;
            if (inputOutput is DevState || inputOutput is IuIODefCommon)
                return Logic.KP.Groups.GMeasurement.State;
            // This TS list holds the same InputTS types that Title gives their own titles to.
            if (inputOutput is ModInputTS || inputOutput is SubInputTS2 || inputOutput is IuDiscreteInput ||
                inputOutput is InputTS_CP2 || inputOutput is InputTS_MP ||
                inputOutput is InputTSTII_USPD || inputOutput is InputTS_CTS ||
                inputOutput is InputMeasurement_TS || inputOutput is InputTS_KPR)
                return Logic.KP.Groups.GMeasurement.TS;
            if (inputOutput is SubInputTS3)
                return Logic.KP.Groups.GMeasurement.TS3;
            if (inputOutput is ModInputDTS || inputOutput is InputDTS_KPR || inputOutput is IuInputDTS)
                return Logic.KP.Groups.GMeasurement.DTS;
            if (inputOutput is IOutputDtu)
                return Logic.KP.Groups.GMeasurement.DTU;
            // SubInputTI and SubInputTII reach TII through two separate checks; joining them would
            // give the same result.
            if (inputOutput is SubInputTI || inputOutput is Input_MeterTI)
                return Logic.KP.Groups.GMeasurement.TII;
            if (inputOutput is SubInputTII)
                return Logic.KP.Groups.GMeasurement.TII;
            if (inputOutput is SubStateTU || inputOutput is ModStateTU)
                return Logic.KP.Groups.GMeasurement.StateTU;
            // Control outputs split into command and plain groups: the isCommand flag or a
            // command-style name selects CmdTU, otherwise TU.
            if (inputOutput is IuOutputTU || inputOutput is SubOutputTU || inputOutput is ModOutputTU ||
                inputOutput is OutputTU_KPR || inputOutput is OutputTU_MP)
            {
                // The name test runs first, but isCommand set to true gives CmdTU whatever the
                // name is; with a plain name and isCommand false, the result is TU.
                if (ExtensionMeasurements.IsCmdTUMeasurement(inputOutput.Name) || isCommand)
                    return Logic.KP.Groups.GMeasurement.CmdTU;
                return Logic.KP.Groups.GMeasurement.TU;
            }
            // Special inputs and IuState are put together under Different rather than under TIT or
            // TS.
            if (inputOutput is IuState || inputOutput is InputTIT_Special || inputOutput is InputTS_Special)
                return Logic.KP.Groups.GMeasurement.Different;

            // IuIODefCommon ends up in State and never reaches here; only types left out of every
            // list above fall through.
            return Logic.KP.Groups.GMeasurement.Undefined;
        }

        /// <summary>
        /// Короткий Т для объекта для Резерва
        /// </summary>
        public static string ShortTitle(this InputOutput inputOutput)
        {
            // Null gives an empty title, as in Title.
            if (inputOutput == null)
                return string.Empty;
            // Chooses by the pin type from GetToi, not by the CLR type, so it can differ from
            // Title for the same object.
            switch (inputOutput.GetToi().TypePin)
            {
                // Only six pin types get short titles, and each one reuses a resource string from
                // Title, so InputTS shows the ModInputTs text.
                case ObjId.ETypePin.NumberInputZeroAnalog:
                    return Resources.SubInputTi;
                case ObjId.ETypePin.Pinnum:
                    return Resources.SubInputTii;
                case ObjId.ETypePin.TITt:
                    return Resources.SubInputTit;
                case ObjId.ETypePin.InputTS:
                    return Resources.ModInputTs;
                case ObjId.ETypePin.NumberInputZeroOutputTU:
                    return Resources.SubOutputTu;
                case ObjId.ETypePin.IuState:
                    return Resources.IuState;
                default:
                    // Other pin types use the same trimmed class name as Title's fallback.
                    string res = inputOutput.GetType().ToString();
                    int pos = res.LastIndexOf('.');
                    if (pos > 0)
                        res = res.Substring(pos + 1, res.Length - pos - 1);
                    return res;
            }
        }

    }

}
