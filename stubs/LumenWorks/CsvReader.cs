// Replacement for the LumenWorks CSV reader, which no registry serves: only the members that
// CSVDataSource calls. The parsing is handed to the served CsvHelper package, which trims the
// spaces around unquoted fields and headers as the replaced reader does; quoted text keeps them.
using System;
using System.IO;
using CsvHelper;

namespace LumenWorks.Framework.IO.Csv
{
    public enum MissingFieldAction
    {
        ParseError,
        ReplaceByEmpty
    }

    public class CsvReader : IDisposable
    {
        private readonly CsvHelper.CsvReader _reader;
        private readonly bool _hasHeaders;
        private bool _firstRecordPending;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            _hasHeaders = hasHeaders;
            _reader = CsvHelper.CsvReader.Create(reader, new CsvReaderOptions { HasHeader = hasHeaders, Separator = ',', TrimWhitespace = true }, false);
            // Without headers the first record gives the field count, so it is read now and handed out first.
            if (!hasHeaders)
                _firstRecordPending = ReadNonBlank();
            FieldCount = hasHeaders ? _reader.Headers.Count : _reader.FieldCount;
        }

        public MissingFieldAction MissingFieldAction { get; set; }

        /// <summary>The number of fields in the first record.</summary>
        public int FieldCount { get; private set; }

        public string[] GetFieldHeaders()
        {
            string[] headers = new string[FieldCount];
            for (int i = 0; i < FieldCount; i++)
                headers[i] = _hasHeaders ? _reader.Headers[i] : "";
            return headers;
        }

        public bool ReadNextRecord()
        {
            if (_firstRecordPending)
            {
                _firstRecordPending = false;
                return true;
            }
            return ReadNonBlank();
        }

        private bool ReadNonBlank()
        {
            while (_reader.Read())
            {
                if (_reader.FieldCount > 1 || _reader.GetString(0).Length > 0)
                    return true;
            }
            return false;
        }

        public string this[int field]
        {
            get
            {
                if (field < _reader.FieldCount)
                    return _reader.GetString(field);
                if (MissingFieldAction == MissingFieldAction.ReplaceByEmpty)
                    return "";
                throw new IndexOutOfRangeException("The record has no field " + field);
            }
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
