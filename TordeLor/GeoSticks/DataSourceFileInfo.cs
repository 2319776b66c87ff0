/*
 * Reads Excel workbooks for the GeoSticks import. DataSourceFileInfo is a change-notifying holder
 * for file facts shown in the UI. ExcelValidator opens a workbook read-only with ExcelDataReader
 * and does one of three things: it scans every worksheet into ExcelWorksheetInfo records, reads
 * the header names of one named sheet, or loads a small preview DataTable from it. Each read
 * method opens and disposes its own stream and reader, so the calls need no order. A missing file
 * returns an empty result, and any exception is written to debug output and returns whatever was
 * gathered so far.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Size and modification time are stored as display strings, not as numbers or dates.
    /// </summary>
    public class DataSourceFileInfo : ObservableObject
    {
        private string _fileSize;
        private string _lastModified;
        private int _totalWorksheets;
        private int _validWorksheets;
        private string _fullPath;

        public string FileSize
        {
            get => _fileSize;
            set => SetProperty(ref _fileSize, value);
        }

        public string LastModified
        {
            get => _lastModified;
            set => SetProperty(ref _lastModified, value);
        }

        public int TotalWorksheets
        {
            get => _totalWorksheets;
            set => SetProperty(ref _totalWorksheets, value);
        }

        public int ValidWorksheets
        {
            get => _validWorksheets;
            set => SetProperty(ref _validWorksheets, value);
        }

        public string FullPath
        {
            get => _fullPath;
            set => SetProperty(ref _fullPath, value);
        }
    }

    public static class ExcelValidator
    {
        /// <summary>
        /// Returns one entry per worksheet in workbook order; an error partway through leaves the
        /// entries already added in the returned list.
        /// </summary>
        public static List<ExcelWorksheetInfo> ScanExcelFile(string filePath)
        {
            var worksheets = new List<ExcelWorksheetInfo>();

            if (!System.IO.File.Exists(filePath))
                return worksheets;

            try
            {
                // Register encoding provider for older Excel files
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

                // FileShare.ReadWrite lets the workbook be opened even while another process holds
                // it open for writing.
                using (var stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                    {
                        // Each pass handles the reader's current sheet. NextResult moves to the
                        // next sheet, and the row reads done during validation stay within the
                        // current sheet.
                        do
                        {
                            var info = new ExcelWorksheetInfo
                            {
                                WorksheetName = reader.Name,
                                RowCount = reader.RowCount,
                                ColumnCount = reader.FieldCount
                            };

                            // Basic validation
                            ValidateWorksheetStructure(reader, info);
                            worksheets.Add(info);

                        } while (reader.NextResult());
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Log the exception but continue processing other files
                System.Diagnostics.Debug.WriteLine($"Error scanning Excel file {filePath}: {ex.Message}");
            }

            return worksheets;
        }

        /// <summary>
        /// Reads forward through the current sheet, so it must run before NextResult is called. The
        /// checks run in this order: no rows, unreadable first row, blank first row, no non-blank
        /// row after it; passing all of them means valid. Any exception marks the sheet invalid
        /// with its message.
        /// </summary>
        private static void ValidateWorksheetStructure(ExcelDataReader.IExcelDataReader reader, ExcelWorksheetInfo info)
        {
            try
            {
                // Check if worksheet has any data
                if (reader.RowCount == 0)
                {
                    info.IsValid = false;
                    info.ValidationMessage = "Worksheet is empty";
                    return;
                }

                // Read first row to check for headers
                if (!reader.Read())
                {
                    info.IsValid = false;
                    info.ValidationMessage = "Cannot read first row";
                    return;
                }

                // Check if first row has any non-empty values (headers)
                bool hasHeaders = false;
                // Row 1 counts as a header row if any cell has non-whitespace text; a row of empty
                // cells fails.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var value = reader.GetValue(i);
                    if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        hasHeaders = true;
                        break;
                    }
                }

                if (!hasHeaders)
                {
                    info.IsValid = false;
                    info.ValidationMessage = "No header data found in row 1";
                    return;
                }

                // Check following rows for data
                int dataRows = 0;
                // Read() runs before the count test, so blank rows are skipped without counting.
                // The loop ends once five non-blank rows are seen or the sheet ends, and one
                // non-blank row is enough to pass.
                while (reader.Read() && dataRows < 5) // Check first 5 data rows
                {
                    bool hasData = false;
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var value = reader.GetValue(i);
                        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            hasData = true;
                            break;
                        }
                    }

                    if (hasData)
                        dataRows++;
                }

                if (dataRows == 0)
                {
                    info.IsValid = false;
                    info.ValidationMessage = "No data rows found";
                    return;
                }

                info.IsValid = true;
                // RowCount here includes the header row, e.g. a header plus 40 data rows reports
                // 41 rows.
                info.ValidationMessage = $"Valid ({reader.RowCount} rows, {reader.FieldCount} columns)";
            }
            catch (System.Exception ex)
            {
                info.IsValid = false;
                info.ValidationMessage = $"Validation error: {ex.Message}";
            }
        }

        /// <summary>
        /// headerRow is 1-based: the skip loop calls Read() headerRow times, so with 3 the third
        /// row becomes current and its cells are read as headers. Cells that are null or whitespace
        /// are left out, so the list holds only named headers, in column order. A worksheet name
        /// that matches no sheet returns an empty list.
        /// </summary>
        public static List<string> ReadColumnHeaders(string filePath, string worksheetName, int headerRow = 1)
        {
            var headers = new List<string>();

            if (!System.IO.File.Exists(filePath))
                return headers;

            try
            {
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

                using (var stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                    {
                        do
                        {
                            // Sheet names are compared with ordinal, case-sensitive string
                            // equality.
                            if (reader.Name == worksheetName)
                            {
                                // Skip to header row
                                for (int i = 0; i < headerRow && reader.Read(); i++)
                                {
                                    // Continue to desired row
                                }

                                // Read headers
                                for (int col = 0; col < reader.FieldCount; col++)
                                {
                                    var value = reader.GetValue(col);
                                    if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        headers.Add(value.ToString());
                                    }
                                }
                                break;
                            }
                        } while (reader.NextResult());
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error reading headers from {filePath}:{worksheetName}: {ex.Message}");
            }

            return headers;
        }

        /// <summary>
        /// Builds a DataTable for one sheet: columns come from the header row, then at most maxRows
        /// following rows are copied. The table is empty if the file or sheet is missing, and
        /// partly filled if reading fails midway.
        /// </summary>
        public static System.Data.DataTable ReadPreviewData(string filePath, string worksheetName, int headerRow = 1, int maxRows = 10)
        {
            var dataTable = new System.Data.DataTable();

            if (!System.IO.File.Exists(filePath))
                return dataTable;

            try
            {
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

                using (var stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                    {
                        do
                        {
                            if (reader.Name == worksheetName)
                            {
                                // Skip to header row
                                for (int i = 0; i < headerRow && reader.Read(); i++)
                                {
                                    // Continue to desired row
                                }

                                // Read headers and create columns
                                var headers = new List<string>();
                                for (int col = 0; col < reader.FieldCount; col++)
                                {
                                    var value = reader.GetValue(col);
                                    // Blank header cells get a name from their 1-based position,
                                    // e.g. the third column becomes Column3.
                                    var headerName = value != null && !string.IsNullOrWhiteSpace(value.ToString())
                                        ? value.ToString()
                                        : $"Column{col + 1}";

                                    // Ensure unique column names
                                    var originalName = headerName;
                                    var counter = 1;
                                    while (headers.Contains(headerName))
                                    {
                                        headerName = $"{originalName}_{counter}";
                                        counter++;
                                    }

                                    headers.Add(headerName);
                                    dataTable.Columns.Add(headerName);
                                }

                                // Read data rows
                                int rowsRead = 0;
                                // Rows are limited by maxRows; with the default of 10 and the
                                // header in row 1, sheet rows 2 to 11 are copied.
                                while (reader.Read() && rowsRead < maxRows)
                                {
                                    var dataRow = dataTable.NewRow();
                                    // Cells past the header count are ignored, and null cells are
                                    // stored as DBNull, which DataTable uses for missing values.
                                    for (int col = 0; col < reader.FieldCount && col < headers.Count; col++)
                                    {
                                        var value = reader.GetValue(col);
                                        dataRow[col] = value ?? System.DBNull.Value;
                                    }
                                    dataTable.Rows.Add(dataRow);
                                    rowsRead++;
                                }

                                // Stops after the matching sheet; later sheets are not read.
                                break;
                            }
                        } while (reader.NextResult());
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error reading preview data from {filePath}:{worksheetName}: {ex.Message}");
            }

            return dataTable;
        }
    }
}
