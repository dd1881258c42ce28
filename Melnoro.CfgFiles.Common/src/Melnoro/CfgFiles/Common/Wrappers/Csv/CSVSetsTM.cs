/*
 * Base for classes that move telemetry sensor and input/output settings between model objects and
 * a CsvSets table. LoadSensors reads data rows starting at 1 and collects one Sensor per SIT row.
 * LoadSensor sends a row to the TI or TIT reader according to the sensor's device type. The header
 * methods write column type codes into row 0 of the protected _csv table, and the SetCells methods
 * fill data rows of the same table. NewHeaderCsv clears the table, so it has to run before the
 * other header writers, which only add columns.
 */
using System.Collections.Generic;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis.TM;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM;

namespace Melnoro.CfgFiles.Common.Wrappers.Csv
{
    public abstract class CsvSetsTM
    {
        #region Fields

        //Add 2 cells. These missing cells are used for arranging the situation correctly
        public const int OffsetCsvRangeSensor = 2 ;

        /// <summary>
        /// Text codes for the NumType column, passed to SetCellsIO as its numType argument.
        /// </summary>
        protected const string NumtypeTIT = "5";
        protected const string NumtypeTS = "3";
        protected const string NumtypeTU = "4";
        protected const string NumtypeStateTU = "24";
        /// <summary>
        /// The table that the header and SetCells methods write to. LoadSensors and the LoadSensor
        /// methods read whichever CsvSets they are given instead.
        /// </summary>
        protected readonly CsvSets _csv = new CsvSets();
        #endregion
       
        #region Methods non-public

        protected List<Sensor> LoadSensors(CsvSets csv)
        {

            var sensors = new List<Sensor>();
            // Rows run from 1 to CountRows inclusive, matching CsvSets' row numbering.
            var count = csv.CountRows();
            for (var row = 1; row <= count; row++)
			{
                // Rows whose NumType is missing or isn't SIT are skipped; a missing value yields
                // default(EOType).
                var numtype = csv.GetCellValue(row, CsvSets.ColumnNumType, default(EOType));
                if(numtype != EOType.SIT) continue;
                var sensor = new Sensor
                {
                    Devnum = csv.GetCellValue(row, CsvSets.ColumnDevID, 0),
                    Devtype = csv.GetCellValue(row, CsvSets.ColumnDevType, default(EOType)),
                    Pinnum = csv.GetCellValue(row, CsvSets.ColumnNumber, 0),
                    Type = csv.GetCellValue(row, CsvSets.ColumnTypeRange, default(ESensor)),
                    MeasureUnit = csv.GetCellValue(row, CsvSets.ColumnSpec, string.Empty)
                };
                // Whether the sensor is merged or appended is decided by Sensor.AddSensor.
                Sensor.AddSensor(sensors, sensor );
			}
	        return sensors;
        }

        protected void LoadSensorTI (CsvSets csv, Sensor sensor, int row)
        {
            sensor.Pinnum = csv.GetCellValue(row, CsvSets.ColumnNumber, 0);
            // MaximumInput defaults to NaN. MinimumInput then defaults to 0 only when a maximum
            // was read, so an absent ValueMax leaves both NaN unless ValueMin is given.
            sensor.MaximumInput = csv.GetCellValue(row, CsvSets.ColumnValueMax, double.NaN);
            sensor.MinimumInput = double.IsNaN(sensor.MaximumInput) ? double.NaN : 0.0;
            sensor.MinimumInput = csv.GetCellValue(row, CsvSets.ColumnValueMin, sensor.MinimumInput);
            sensor.TH1 = csv.GetCellValue(row, CsvSets.ColumnCTH1, double.NaN);
            sensor.TH2 = csv.GetCellValue(row, CsvSets.ColumnCTH2, double.NaN);
            sensor.TH3 = csv.GetCellValue(row, CsvSets.ColumnCTH3, double.NaN);
            sensor.TH4 = csv.GetCellValue(row, CsvSets.ColumnCTH4, double.NaN);
            sensor.TH5 = csv.GetCellValue(row, CsvSets.ColumnCTH5, double.NaN);
            sensor.TH6 = csv.GetCellValue(row, CsvSets.ColumnCTH6, double.NaN);
            // Setting toUpperColumn makes an empty CKf fall back to a "CKF" column.
            sensor.Coefficient = csv.GetCellValue(row, CsvSets.ColumnCKf, double.NaN, true );
            // Gives -1 when TypeRange is missing.
            var typeRange = csv.GetCellValue(row, CsvSets.ColumnTypeRange, -1);
            var tempSensor = (ESensor)(typeRange - OffsetCsvRangeSensor);

            // A TypeRange of 0 forces a coefficient of 1.0. Otherwise CKf is used, and Kf is read
            // only when CKf gave nothing.
            if (typeRange == 0)
                sensor.Coefficient = 1.0;
            else 
                sensor.Coefficient = double.IsNaN(sensor.Coefficient) 
                    ? csv.GetCellValue(row, CsvSets.ColumnKf, double.NaN) : sensor.Coefficient;
            // Engineering-unit transformation is enabled only for TypeRange 2 and above, the same
            // threshold used to derive the sensor type.
            sensor.TransformationEU = typeRange >= OffsetCsvRangeSensor; 
            var tempTypeRange = csv.GetCellValue(row, CsvSets.ColumnSensor, -1);
            // An explicit Sensor column wins. Only when it is absent and TypeRange is at least 2
            // is the type derived as TypeRange minus the offset, so TypeRange 5 gives ESensor
            // value 3. With neither column present, the type is set to (ESensor)(-1).
            if (tempTypeRange < 0 && typeRange >= OffsetCsvRangeSensor)
                sensor.Type = tempSensor;
            else
                sensor.Type = (ESensor)tempTypeRange;

        }

        /// <summary>
        /// Follows the same steps as LoadSensorTI, but reads only the thresholds CTH1 to CTH4. It
        /// also reads the Inaccuracy column, which defaults to 0.
        /// </summary>
        protected void LoadSensorTIT (CsvSets csv, Sensor sensor, int row)
        {
            sensor.Pinnum = csv.GetCellValue(row, CsvSets.ColumnNumber, 0);
            sensor.MaximumInput = csv.GetCellValue(row, CsvSets.ColumnValueMax, double.NaN);
            sensor.MinimumInput = double.IsNaN(sensor.MaximumInput) ? double.NaN : 0.0;
            sensor.MinimumInput = csv.GetCellValue(row, CsvSets.ColumnValueMin, sensor.MinimumInput);
            sensor.TH1 = csv.GetCellValue(row, CsvSets.ColumnCTH1, double.NaN);
            sensor.TH2 = csv.GetCellValue(row, CsvSets.ColumnCTH2, double.NaN);
            sensor.TH3 = csv.GetCellValue(row, CsvSets.ColumnCTH3, double.NaN);
            sensor.TH4 = csv.GetCellValue(row, CsvSets.ColumnCTH4, double.NaN);
            sensor.Coefficient = csv.GetCellValue(row, CsvSets.ColumnCKf, double.NaN, true);

            var typeRange = csv.GetCellValue(row, CsvSets.ColumnTypeRange, -1);
            var tempSensor = (ESensor)(typeRange - OffsetCsvRangeSensor);

            if (typeRange == 0)
                sensor.Coefficient = 1.0;
            else
                sensor.Coefficient = double.IsNaN(sensor.Coefficient)
                    ? csv.GetCellValue(row, CsvSets.ColumnKf, double.NaN) : sensor.Coefficient;
            sensor.TransformationEU = typeRange >= OffsetCsvRangeSensor;
            var tempTypeRange = csv.GetCellValue(row, CsvSets.ColumnSensor, -1);
            if (tempTypeRange < 0 && typeRange >= OffsetCsvRangeSensor)
                sensor.Type = tempSensor;
            else
                sensor.Type = (ESensor)tempTypeRange;

            sensor.InaccuracyDiscrete = csv.GetCellValue(row, CsvSets.ColumnInaccuracy, 0.0);
        }

        /// <summary>
        /// Only USO, TIT and TI devices load settings; other device types leave the sensor
        /// untouched.
        /// </summary>
        protected void LoadSensor(CsvSets csv, Sensor sensor, int row)
        {
            switch (sensor.Devtype)
            {
                case EOType.USO:
                case EOType.TIT:
                    LoadSensorTIT(csv, sensor, row);
                    break;
                case EOType.TI:
                    LoadSensorTI(csv, sensor, row);
                    break;
            }
        }

        /// <summary>
        /// Clears the whole table before writing, so any rows or columns set earlier are lost. Row
        /// 0 then receives the type code of each base column.
        /// </summary>
        protected void NewHeaderCsv()
        {
            _csv.Clear();
            _csv.SetCellValue(0, CsvSets.ColumnNumber, "I2");
            _csv.SetCellValue(0, CsvSets.ColumnName, "STR");
            _csv.SetCellValue(0, CsvSets.ColumnMemo, "STR");
            _csv.SetCellValue(0, CsvSets.ColumnMaskCenters, "H1");
            _csv.SetCellValue(0, CsvSets.ColumnMaskGroup, "H4");
            _csv.SetCellValue(0, CsvSets.ColumnNumType, "U1");
            _csv.SetCellValue(0, CsvSets.ColumnChange, "U1");
        }

        /// <summary>
        /// Adds columns to an existing header without clearing it, so it must be called after
        /// NewHeaderCsv.
        /// </summary>
        protected void TsHeaderCsv()
        {
            _csv.SetCellValue(0, CsvSets.ColumnInverse, "BIT");
            _csv.SetCellValue(0, CsvSets.ColumnCInverse, "BIT");
            _csv.SetCellValue(0, CsvSets.ColumnPrio, "U1");             
        }

        /// <summary>
        /// Writes type codes to row 0 for the coefficient, the limits, the range, the sensor and
        /// six thresholds.
        /// </summary>
        protected void TiHeaderCsv()
        {
            _csv.SetCellValue(0, CsvSets.ColumnKf, "R8");              
            _csv.SetCellValue(0, CsvSets.ColumnValueMin, "R8");        
            _csv.SetCellValue(0, CsvSets.ColumnValueMax, "R8");        
            _csv.SetCellValue(0, CsvSets.ColumnTypeRange, "U1");       
            _csv.SetCellValue(0, CsvSets.ColumnSensor, "U1");          
            _csv.SetCellValue(0, CsvSets.ColumnCTH1, "R8");            
            _csv.SetCellValue(0, CsvSets.ColumnCTH2, "R8");            
            _csv.SetCellValue(0, CsvSets.ColumnCTH3, "R8");            
            _csv.SetCellValue(0, CsvSets.ColumnCTH4, "R8");
            _csv.SetCellValue(0, CsvSets.ColumnCTH5, "R8");        
            _csv.SetCellValue(0, CsvSets.ColumnCTH6, "R8");    
        }

        /// <summary>
        /// Differs from TiHeaderCsv by adding the CKf, CInverse and Inaccuracy columns and stopping
        /// at CTH4. Calling both methods just rewrites the shared cells with the same codes.
        /// </summary>
        protected void TitHeaderCsv()
        {
            _csv.SetCellValue(0, CsvSets.ColumnKf, "R8");              
            _csv.SetCellValue(0, CsvSets.ColumnValueMin, "R8");        
            _csv.SetCellValue(0, CsvSets.ColumnValueMax, "R8");        
            _csv.SetCellValue(0, CsvSets.ColumnTypeRange, "U1");       
            _csv.SetCellValue(0, CsvSets.ColumnSensor, "U1");          
            _csv.SetCellValue(0, CsvSets.ColumnCKf, "STR");            
            _csv.SetCellValue(0, CsvSets.ColumnCInverse, "BIT");       
            _csv.SetCellValue(0, CsvSets.ColumnCTH1, "R8");            
            _csv.SetCellValue(0, CsvSets.ColumnCTH2, "R8");            
            _csv.SetCellValue(0, CsvSets.ColumnCTH3, "R8");            
            _csv.SetCellValue(0, CsvSets.ColumnCTH4, "R8");            
            _csv.SetCellValue(0, CsvSets.ColumnInaccuracy, "U2");      
        }

        protected void PrdataHeaderCsv()
        {
            _csv.SetCellValue(0, CsvSets.ColumnIzmPeriod, "U2");
            _csv.SetCellValue(0, CsvSets.ColumnPollPeriod, "U2");       
            _csv.SetCellValue(0, CsvSets.ColumnInverse, "BIT");         
            _csv.SetCellValue(0, CsvSets.ColumnPrio, "U1");             
        }

        /// <summary>
        /// Masks are written as uppercase hex text, the form that GetMaskCenters and GetMaskGroups
        /// parse back.
        /// </summary>
        protected void SetCellsIO(int row, InputOutput input, string numType)
        {
            _csv.SetCellValue(row, CsvSets.ColumnNumber, input.Pinnum);
            _csv.SetCellValue(row, CsvSets.ColumnNumType, numType);
            _csv.SetCellValue(row, CsvSets.ColumnMaskCenters, input.MaskCenters.ToString("X"));
            _csv.SetCellValue(row, CsvSets.ColumnMaskGroup, input.MaskGroups.ToString("X"));            
        }

        protected void SetCellsOPC(int row, int inverse, string coef = null )
        {
            // Blank coefficient text and a negative inverse value count as "not set" and leave
            // those cells unchanged.
            if(!string.IsNullOrWhiteSpace(coef))_csv.SetCellValue(row, CsvSets.ColumnCKf, coef );
            if (inverse >= 0) _csv.SetCellValue(row, CsvSets.ColumnCInverse, inverse );
        }

        protected void SetCellsSensor(int row, int inaccuracyMul10, ESensor sensor, SensorXRange[] sensorRanges)
        {
             // The Sensor cell is always written. The Inaccuracy and XNull cells are written only
             // when inaccuracyMul10 is positive.
             _csv.SetCellValue(row, CsvSets.ColumnSensor, (int)sensor);

            if (inaccuracyMul10 <= 0) return;
            // inaccuracyMul10 is in tenths of a percent of the range maximum. Example: 15 means
            // 1.5 %, and with xmax 1000 that gives 1000 * 1.5 / 100 + 0.5 = 15.5. The ushort cast
            // truncates this to 15, so the added 0.5 makes the truncation round to the nearest
            // value.
            var inaccuracyPer = inaccuracyMul10 / 10.0;
            var xnull = 0;
            var inaccuracy = 0.0;
            // A sensor value outside sensorRanges writes Inaccuracy 0 and XNull 0.
            if ((int)sensor >= 0 && (int)sensor < sensorRanges.Length)
            {
                var setRange = sensorRanges[(int)sensor];
                xnull = setRange.xnull;
                inaccuracy = setRange.xmax * inaccuracyPer / 100.0 + 0.5;
            }
            _csv.SetCellValue(row, CsvSets.ColumnInaccuracy,(ushort)inaccuracy);
            _csv.SetCellValue(row, CsvSets.ColumnXNull, xnull);
        }
        #endregion
    }

}
