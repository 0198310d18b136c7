/*
 * Renders a Dapper CommandDefinition as text for diagnosing queries, without running it. The
 * parameter object is flattened into name, value and type entries, which are then written three
 * ways. First come T-SQL DECLARE lines, whose SQL Server type and literal come from GetSqlType and
 * GetSqlValue. Then comes the command text, so each @name is declared before the statement uses
 * it. Last is a detail list built with FormatValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using Dapper;

namespace CalleLia.SqlDiagnostics
{
    public static class DapperCommandDebug
    {
        /// <summary>
        /// One flattened parameter. For DynamicParameters, Type is the runtime type of the value;
        /// otherwise it is the declared property type with Nullable unwrapped.
        /// </summary>
        private sealed class ParameterInfoValue
        {
            public string Name { get; set; }

            public object Value { get; set; }

            public Type Type { get; set; }
        }

        /// <summary>
        /// Collects the parameters once, so both loops list them in the same order. A command
        /// without parameters still yields every section header, each followed by an empty list.
        /// </summary>
        public static string Dump(CommandDefinition command)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("========== DAPPER COMMAND ==========");
            sb.AppendLine();
            sb.AppendLine("---------- DECLARE PARAMETERS ------");
            var parameters = GetParameters(command.Parameters);
            foreach (var p in parameters)
            {
                // Example: a string property Name = "abc" becomes DECLARE @Name nvarchar(3) =
                // N'abc';. GetParameters already stripped any prefix, so "@" is not doubled.
                sb.Append("DECLARE @");
                sb.Append(p.Name);
                sb.Append(" ");
                sb.Append(GetSqlType(p.Type, p.Value));
                sb.Append(" = ");
                sb.Append(GetSqlValue(p.Value));
                sb.AppendLine(";");
            }

            sb.AppendLine();
            sb.AppendLine("---------- SQL ---------------------");
            sb.AppendLine(command.CommandText);
            sb.AppendLine();
            sb.AppendLine("---------- PARAMETERS DETAIL -------");
            foreach (var p in parameters)
            {
                sb.Append('@');
                sb.Append(p.Name);
                sb.Append(": ");

                if (p.Value == null || p.Value == DBNull.Value)
                {
                    sb.Append("NULL");
                }
                else
                {
                    sb.Append("CLR=");
                    sb.Append(p.Type.FullName);
                    sb.Append(", Value=");

                    sb.Append(FormatValue(p.Value));
                    // Kind and Ticks expose what the formatted text hides: whether the value is
                    // Local, Utc or Unspecified, and its exact tick count.
                    if (p.Value is DateTime dt)
                    {
                        sb.Append(", Kind=");
                        sb.Append(dt.Kind);
                        sb.Append(", Ticks=");
                        sb.Append(dt.Ticks);
                    }
                }

                sb.AppendLine();
            }

            sb.AppendLine("====================================");
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// A null object gives an empty list. DynamicParameters is read by name; anything else,
        /// such as an anonymous object, is read through its public readable instance properties.
        /// </summary>
        private static List<ParameterInfoValue> GetParameters(object parameters)
        {
            List<ParameterInfoValue> list = new List<ParameterInfoValue>();
            if (parameters == null)
            {
                return list;
            }
            if (parameters is DynamicParameters dp)
            {
                foreach (string name in dp.ParameterNames)
                {
                    object value = null;
                    // Any exception from Get is swallowed, so the parameter is still listed with a
                    // null value and type object, which renders as nvarchar(max) = NULL.
                    try
                    {
                        value = dp.Get<object>(name);
                    }
                    catch
                    {
                    }
                    list.Add(new ParameterInfoValue
                    {
                        Name = RemoveParameterPrefix(name),
                        Value = value,
                        Type = value != null ? value.GetType() : typeof(object)
                    });
                }
                return list;
            }
            // For property-based objects the declared type is kept even when the value is null. A
            // null string property therefore declares nvarchar(max), and a null int? declares int.
            PropertyInfo[] properties = parameters.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo p in properties)
            {
                if (p.CanRead)
                {
                    object value = p.GetValue(parameters, null);
                    list.Add(new ParameterInfoValue
                    {
                        Name = RemoveParameterPrefix(p.Name),
                        Value = value,
                        Type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType
                    });
                }
            }
            return list;
        }

        private static string RemoveParameterPrefix(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            char c = name[0];
            if (c == '@' || c == ':' || c == '?')
            {
                return name.Substring(1);
            }
            return name;
        }

        /// <summary>
        /// Nullable and enum types are reduced first, so a nullable enum over int declares int.
        /// Only strings use the value: null gives nvarchar(max), an empty string nvarchar(1), 12
        /// characters nvarchar(12), and over 4000 characters nvarchar(max). Unlisted types such as
        /// char or uint also fall back to nvarchar(max).
        /// </summary>
        private static string GetSqlType(Type type, object value)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                type = Enum.GetUnderlyingType(type);
            }
            if (type == typeof(string))
            {
                if (value == null)
                {
                    return "nvarchar(max)";
                }
                string s = (string)value;
                if (s.Length == 0)
                {
                    return "nvarchar(1)";
                }
                if (s.Length <= 4000)
                {
                    return "nvarchar(" + s.Length + ")";
                }
                return "nvarchar(max)";
            }
            if (type == typeof(DateTime))
            {
                return "datetime2(7)";
            }
            if (type == typeof(DateTimeOffset))
            {
                return "datetimeoffset(7)";
            }
            if (type == typeof(Guid))
            {
                return "uniqueidentifier";
            }
            if (type == typeof(bool))
            {
                return "bit";
            }
            if (type == typeof(byte))
            {
                return "tinyint";
            }
            if (type == typeof(short))
            {
                return "smallint";
            }
            if (type == typeof(int))
            {
                return "int";
            }
            if (type == typeof(long))
            {
                return "bigint";
            }
            if (type == typeof(float))
            {
                return "real";
            }
            if (type == typeof(double))
            {
                return "float";
            }
            if (type == typeof(decimal))
            {
                return "decimal(38, 18)";
            }
            if (type == typeof(byte[]))
            {
                return "varbinary(max)";
            }
            if (type == typeof(TimeSpan))
            {
                return "time(7)";
            }
            return "nvarchar(max)";
        }

        /// <summary>
        /// Writes a T-SQL literal that matches the declared type. The numeric branches use the
        /// invariant culture, so the decimal separator is always a point, e.g. 1.5m gives 1.5.
        /// </summary>
        private static string GetSqlValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "NULL";
            }
            if (value is string t)
            {
                // Single quotes are doubled, so it's becomes N'it''s'.
                return "N'" + t.Replace("'", "''") + "'";
            }
            if (value is DateTime dt)
            {
                // Seven fractional digits match the datetime2(7) that GetSqlType declares; for
                // DateTimeOffset the zzz suffix adds the offset, such as +02:00.
                return "'" + dt.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "'";
            }
            if (value is DateTimeOffset dto)
            {
                return "'" + dto.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture) + "'";
            }
            if (value is Guid g)
            {
                return "'" + g.ToString() + "'";
            }
            if (value is bool b)
            {
                return b ? "1" : "0";
            }
            if (value is byte[] bytes)
            {
                // Bytes become an uppercase hex literal: { 10, 255 } gives 0x0AFF, and an empty
                // array gives 0x.
                StringBuilder hex = new StringBuilder("0x");
                foreach (byte byteValue in bytes)
                {
                    hex.Append(byteValue.ToString("X2"));
                }
                return hex.ToString();
            }
            if (value is TimeSpan ts)
            {
                return "'" + ts.ToString() + "'";
            }
            // Enums are tested before the integer branch because a boxed enum does not match "is
            // int"; they are written as their numeric value.
            if (value.GetType().IsEnum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            if (value is float || value is double || value is decimal)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is byte || value is short || value is int || value is long || value is ushort || value is uint || value is ulong)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Remaining types, such as char or sbyte, are written as a quoted Unicode string with
            // quotes doubled.
            return "N'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }

        /// <summary>
        /// The readable form for the detail section. DateTime uses a space instead of T,
        /// DateTimeOffset uses the round-trip "O" format, and everything else goes through
        /// invariant Convert.ToString, with a null result turned into an empty string.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "NULL";
            }
            if (value is DateTime dt)
            {
                return dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            }
            if (value is DateTimeOffset dto)
            {
                return dto.ToString("O", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }
    }
}
