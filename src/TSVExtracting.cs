// The game's typed reads of table cells (rows from TSVParser), each with the fallback the caller gives.
using System;
using System.Globalization;
using Big;

/// <summary>
/// Reads cell column of a row as a given kind. When the cell is missing, blank or unreadable the
/// fallback gets the reason (an exception naming the table row and column) and gives the value;
/// toError makes a fallback that throws that reason. Without a fallback such a cell is an error.
/// </summary>
public static class TSVExtracting
{
    /// <summary>A cell is missing, blank or unreadable.</summary>
    public class CellException : Exception
    {
        public CellException(string[] line, int column, string problem, Exception inner = null)
            : base(TSVParser.parser.describe(line) + ", column " + column + ": " + problem, inner) { }
    }

    public static string asString(this string[] line, int column, Func<Exception, string> fallback = null) =>
        read(line, column, cell => cell, fallback);

    public static int asInt(this string[] line, int column, Func<Exception, int> fallback = null) =>
        read(line, column, cell => checked((int)whole(cell)), fallback);

    public static long asLong(this string[] line, int column, Func<Exception, long> fallback = null) =>
        read(line, column, whole, fallback);

    public static float asFloat(this string[] line, int column, Func<Exception, float> fallback = null) =>
        read(line, column, cell => float.Parse(cell.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture), fallback);

    /// <summary>true/false in any case, or 1/0.</summary>
    public static bool asBool(this string[] line, int column, Func<Exception, bool> fallback = null) =>
        read(line, column, cell =>
        {
            var t = cell.Trim();
            return t == "1" ? true : t == "0" ? false : bool.Parse(t);
        }, fallback);

    /// <summary>Numbers such as "300", "2.10E+07" or "1.5E+400".</summary>
    public static BigDouble asBigDouble(this string[] line, int column, Func<Exception, BigDouble> fallback = null) =>
        read(line, column, BigDouble.Parse, fallback);

    /// <summary>An enum value by name (any case); numbers that name no value are refused.</summary>
    public static T asEnum<T>(this string[] line, int column, Func<Exception, T> fallback = null) where T : struct, Enum =>
        read(line, column, cell =>
        {
            var value = (T)Enum.Parse(typeof(T), cell.Trim(), true);
            if (!Enum.IsDefined(typeof(T), value)) throw new FormatException("'" + cell + "' is no " + typeof(T).Name);
            return value;
        }, fallback);

    /// <summary>The cell turned into a T by parse; the fallback also when parse fails.</summary>
    public static T asCustom<T>(this string[] line, int column, Func<string, T> parse, Func<Exception, T> fallback = null) =>
        read(line, column, parse, fallback);

    /// <summary>The row has the column and it is not blank.</summary>
    public static bool nonEmpty(this string[] line, int column) =>
        line != null && column >= 0 && column < line.Length && !string.IsNullOrWhiteSpace(line[column]);

    /// <summary>A fallback that throws the reason, which names the row and column.</summary>
    public static Func<Exception, T> toError<T>(this string[] line) => reason => throw reason;

    public static Func<Exception, string> toError(this string[] line) => toError<string>(line);

    static long whole(string cell)
    {
        var t = cell.Trim();
        if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
        var d = double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
        if (d != Math.Floor(d)) throw new FormatException("'" + cell + "' is not a whole number");
        return checked((long)d);
    }

    static T read<T>(string[] line, int column, Func<string, T> convert, Func<Exception, T> fallback)
    {
        CellException reason;
        if (!nonEmpty(line, column))
        {
            bool missing = line == null || column < 0 || column >= line.Length;
            reason = new CellException(line, column, missing ? "missing" : "blank");
        }
        else
        {
            try
            {
                return convert(line[column]);
            }
            catch (Exception e)
            {
                reason = new CellException(line, column, "cannot read '" + line[column] + "': " + e.Message, e);
            }
        }
        if (fallback == null) throw reason;
        return fallback(reason);
    }
}
