/*
 * Builds filter expressions as text rather than evaluating them. Each FA wrapper type holds a
 * fragment of expression source in Value, and the static helpers nest fragments into calls such as
 * And( a, b ) or Not( x ). Implicit conversions let callers pass plain strings, ints, bools and
 * byte arrays, which become quoted, invariant-culture or base64 literals. They also let a
 * byte-array fragment stand where a string or integer is expected, by wrapping it in a conversion
 * call. The caller reads the finished expression from the outermost fragment's Value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Obrotro.GroupPolicy.Filters
{
    internal static class Expr
    {
        internal class FAType
        {
            /// <summary>
            /// Holds expression source text, not a runtime value. ToString returns it, so fragments
            /// can be joined with the + operator.
            /// </summary>
            public string Value { get; protected set; }

            public override string ToString()
            {
                return Value;
            }
        }

        internal class FAString : FAType
        {
            public FAString(string value)
            {
                Value = value;
            }

            /// <summary>
            /// Lets a C# string be passed wherever an FAString is expected; it becomes a quoted
            /// literal, so "x" yields "\"x\"".
            /// </summary>
            public static implicit operator FAString(string str)
            {
                return LiteralString(str);
            }

            /// <summary>
            /// Wraps a byte-array fragment in a ByteArrayToString call instead of reinterpreting
            /// its text.
            /// </summary>
            public static implicit operator FAString(FAByteArray array)
            {
                return ByteArrayToString(array);
            }
        }

        internal class FAInteger : FAType
        {
            public FAInteger(string value)
            {
                Value = value;
            }

            public static implicit operator FAInteger(Int32 i)
            {
                return LiteralInteger(i);
            }

            /// <summary>
            /// Wraps a byte-array fragment in a ByteArrayToInt call, e.g. for a registry value read
            /// with RegistryValue.
            /// </summary>
            public static implicit operator FAInteger(FAByteArray array)
            {
                return ByteArrayToInt(array);
            }
        }

        internal class FAByteArray : FAType
        {
            public FAByteArray(string value)
            {
                Value = value;
            }

            /// <summary>
            /// A raw byte array becomes a base64 literal through LiteralByteArray.
            /// </summary>
            public static implicit operator FAByteArray(byte[] array)
            {
                return LiteralByteArray(array);
            }
        }

        internal class FABoolean : FAType
        {
            public FABoolean(string value)
            {
                Value = value;
            }

            public static implicit operator FABoolean(bool b)
            {
                return new FABoolean(b ? "true" : "false");
            }
        }

        public static FABoolean WildcardMatch(FAString pattern, FAString str)
        {
            return new FABoolean("Obrotro.Policy.Templates:WildcardMatch( " + pattern + ", " + str + " )");
        }

        public static FABoolean IsStringInMultistring(FAByteArray multistring, FAString pattern,
                                                      FABoolean caseSensitive)
        {
            return new FABoolean("Obrotro.Policy.Templates:IsStringInMultiString( " + multistring + ", " + pattern + ", " +
                                caseSensitive + " )");
        }

        public static FABoolean IsIpInRange(FAString ip, FAByteArray start, FAByteArray end)
        {
            return new FABoolean("Obrotro.Policy.Templates:IsIpInRange( " + ip + ", " + start + ", " + end + " )");
        }

        public static FABoolean CheckOUMembership(FAString dn)
        {
            return new FABoolean("Obrotro.Policy.Templates:CheckOUMembership( " + dn + " )");
        }

        public static FABoolean CheckSidMembership(FAByteArray sid)
        {
            return new FABoolean("Obrotro.Policy.Templates:CheckSidMembership( " + sid + " )");
        }

        public static FAInteger CurrentSession()
        {
            return new FAInteger("Obrotro.Policy.Templates:CurrentSession()");
        }

        /// <summary>
        /// Refers to the value by name with a leading $, so the name is inserted unquoted and
        /// unescaped.
        /// </summary>
        public static FABoolean RegistryValueExists(string name)
        {
            return new FABoolean("$" + name + ".isValid");
        }

        public static FAByteArray RegistryValue(string name)
        {
            return new FAByteArray("$" + name + ".value");
        }

        public static FAString IntToString(FAInteger integer)
        {
            return new FAString("SelbeVel.GroupPolicyFramework.FunctionTypes:IntToString(" + integer + ")");
        }

        public static FAString ByteArrayToString(FAByteArray byteArray)
        {
            return new FAString("SelbeVel.GroupPolicyFramework.FunctionTypes:ByteArrayToString(" + byteArray + ")");
        }

        public static FAInteger ByteArrayToInt(FAByteArray byteArray)
        {
            return new FAInteger("SelbeVel.GroupPolicyFramework.FunctionTypes:ByteArrayToInt(" + byteArray + ")");
        }

        public static FABoolean Equal(FAString lhs, FAString rhs)
        {
            return new FABoolean("Equal( " + lhs + ", " + rhs + " )");
        }

        public static FABoolean Equal(FAInteger lhs, FAInteger rhs)
        {
            return new FABoolean("Equal( " + lhs + ", " + rhs + " )");
        }

        /// <summary>
        /// Joins the operands' Value texts with commas; And(a, b) with texts x and y gives "And( x,
        /// y )".
        /// </summary>
        public static FABoolean And(params FABoolean[] operands)
        {
            return new FABoolean("And( " + string.Join(", ", operands.Select(o => o.Value).ToArray()) + " )");
        }

        public static FABoolean Or(params FABoolean[] operands)
        {
            return new FABoolean("Or( " + string.Join(", ", operands.Select(o => o.Value).ToArray()) + " )");
        }

        public static FABoolean Not(FABoolean expression)
        {
            return new FABoolean("Not( " + expression + " )");
        }

        /// <summary>
        /// Unlike the other helpers, this emits no function call: operands are joined with " + ",
        /// e.g. "\"a\" + \"b\"".
        /// </summary>
        public static FAString Concat(params FAString[] operands)
        {
            return new FAString(string.Join(" + ", operands.Select(o => o.Value).ToArray()));
        }

        public static FAString LiteralString(string str)
        {
            return new FAString('"' + str + '"');
        }

        /// <summary>
        /// Invariant culture keeps the digits and sign the same whatever the current culture is.
        /// </summary>
        public static FAInteger LiteralInteger(int integer)
        {
            return new FAInteger(integer.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Brackets mark a byte array; {1, 2, 3} gives "[AQID]".
        /// </summary>
        public static FAByteArray LiteralByteArray(byte[] array)
        {
            return new FAByteArray("[" + Convert.ToBase64String(array) + "]");
        }
    }
}
