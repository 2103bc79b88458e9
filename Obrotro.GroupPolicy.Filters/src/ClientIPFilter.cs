/*
 * Models a filter that tests whether the client's IP address, read from a registry value, falls in
 * a configured range. The text form in FilterValue accepts a CIDR prefix, a single IPv6 or IPv4
 * address, a "start-end" pair, or an IPv4 pattern with "*" wildcards. ValidateRange parses that
 * text into Start and End byte arrays, which are kept in the property bag and used by Expression,
 * Overlaps and Contains. Because only FilterValue is serialized, the bounds are parsed again
 * whenever they are found missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Net;
using Obrotro.GroupPolicy.Filters.AttributeTypes;
using Obrotro.GroupPolicy.Filters.Resources;
using Obrotro.GroupPolicy.Filters.Views;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Microsoft.Win32;

namespace Obrotro.GroupPolicy.Filters
{
    [Filter("ClientIP", typeof(OptionalStringParameters), typeof(ClientIPFilterEdit), typeof(ClientIPFilterEdit), "1.0", Phase.Session, Phase.User)]
    public sealed class ClientIPFilter : FilterBase
    {
        /// <summary>
        /// Registry value that holds the client address, declared by GetAttributes and tested by
        /// Expression.
        /// </summary>
        private const string RegistryValue = "ClientIP";

        /// <summary>
        /// Lower bound of the parsed range, stored as address bytes with leading zero bytes
        /// removed; End is the upper bound in the same form.
        /// </summary>
        private byte[] Start
        {
            get { return PropertyBag.Get(() => Start); }
            set { PropertyBag.Set(() => Start, value); }
        }

        private byte[] End
        { 
            get { return PropertyBag.Get(() => End); }
            set { PropertyBag.Set(() => End, value); }
        }

        public ClientIPFilter(TransactionalPropertyBag propertyBag, OptionalStringParameters parameters)
            : base(propertyBag)
        {
            // An empty value leaves FilterValue unset so the filter can be created first and
            // filled in later; Validate then falls back to Name.
            if (!String.IsNullOrEmpty(parameters.FilterValue))
            {
                this.FilterValue = parameters.FilterValue;
            }
        }

        public override string FilterValue
        {
            get { return PropertyBag.Get(() => FilterValue); }
            set
            {
                // Parsing before storing means an unparsable value throws and never reaches the
                // bag, and a valid one also refreshes Start and End.
                ValidateRange(value, true);
                PropertyBag.Set(() => FilterValue, value);
            }
        }

        public override void Validate()
        {
            base.Validate();
            try
            {
                // With no value, the filter's Name is used as the range and is parsed by the
                // setter; otherwise the text is only checked, and the stored bounds are left as
                // they are.
                if (String.IsNullOrEmpty(this.FilterValue))
                {
                    this.FilterValue = Name;
                }
                else
                {
                    ValidateRange(this.FilterValue, false);
                }
            }
            catch (FormatException fe)
            {
                // A parse error from IPAddress.Parse or Int32.Parse is rethrown as
                // InvalidOperationException, the type the other filters raise from Validate.
                throw new InvalidOperationException(fe.Message, fe);
            }
        }

        internal override IEnumerable<IAttribute> GetAttributes(Phase phase)
        {
            return new IAttribute[] 
            {
                new RegistryAttributeType(phase, RegistryValue)
            };
        }

        public override string Synopsis
        {
            get { return Strings.ClientIPSynopsis(LocalizedMode, FilterValue); }
        }

        public override string Expression()
        {
            // Bounds are missing after deserialization, so they are rebuilt from FilterValue
            // before being embedded in the expression.
            if (Start == null)
            {
                ValidateRange(this.FilterValue, true);
            }

            Expr.FABoolean expr = Expr.And(
                Expr.RegistryValueExists(RegistryValue),
                Expr.IsIpInRange(Expr.RegistryValue(RegistryValue), Start, End));

            if (this.Mode == Mode.Deny)
            {
                expr = Expr.Not(expr);
            }
            return expr.Value;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override bool Matches(string search)
        {
            try
            {
                ClientIPFilter filter = new ClientIPFilter(new TransactionalPropertyBag(), new OptionalStringParameters());
                filter.FilterValue = search;
                return this.Overlaps(filter);
            }
            catch
            {
                // Any failure to parse the search falls back to a plain substring test on the
                // stored text, so "10.1" still matches "10.1.*".
                return this.FilterValue.Contains(search);
            }
        }

        public override bool Overlaps(IFilter other)
        {
            // Only another client IP filter can overlap; any other filter type gives false.
            ClientIPFilter otherFilter = other as ClientIPFilter;
            if (otherFilter == null)
            {
                return false;
            }

            // Bounds are missing after deserialization, because only FilterValue is serialized.
            // They are parsed again here, as Expression does.
            if (this.Start == null)
            {
                ValidateRange(this.FilterValue, true);
            }
            if (otherFilter.Start == null)
            {
                otherFilter.ValidateRange(otherFilter.FilterValue, true);
            }

            // Either the other range has an endpoint in this one, or this one lies inside it.
            return this.Contains(otherFilter.Start) || this.Contains(otherFilter.End) || otherFilter.Contains(this.Start);
        }

        protected override IEnumerable<string> DataProperties
        {
            get { return new [] { "FilterValue" }; }
        }

        public override IFilter Clone()
        {
            // The copied bag already holds FilterValue and the bounds, and the empty parameters
            // leave them untouched.
            return new ClientIPFilter(CopyPropertyBag(), new OptionalStringParameters());
        }

        private bool Contains(byte[] address)
        {
            // True when Start <= address <= End under the ordering of LessThanOrEqual.
            return LessThanOrEqual(this.Start, address) && LessThanOrEqual(address, this.End);
        }

        private void ValidateRange(string range, bool saveValues)
        {
            // Throws ArgumentException here; the format errors raised below are FormatException.
            if (String.IsNullOrEmpty(range))
            {
                throw new ArgumentException(Strings.ClientIPErrorEmptyString);
            }

            byte[] start = null;
            byte[] end = null;

            // Each branch returns early, and the finally block saves the bounds only when parsing
            // got that far, so a failing parse never leaves half-updated bounds.
            try
            {
                int separator = range.IndexOf('/');
                if (separator != -1)
                {
                    int mask = Int32.Parse(range.Substring(separator + 1), CultureInfo.CurrentCulture);
                    start = ToBytes(range.Substring(0, separator));
                    start = MinValue(start, mask);
                    end = MaxValue(start, mask);
                    return;
                }

                // Any colon means one IPv6 address, so the range is that single address; the '-'
                // and '*' forms are checked only after this.
                if (range.Contains(':'))
                {
                    start = ToBytes(range);
                    end = start;
                    return;
                }

                // For "a-b" each side is parsed on its own, and the first '-' is the separator.
                separator = range.IndexOf('-');
                if (separator != -1)
                {
                    byte[] s = ToBytes(range.Substring(0, separator));
                    end = ToBytes(range.Substring(separator + 1));
                    start = s;
                    return;
                }

                if (range.Contains('*'))
                {
                    // A digit after the first '*', as in "10.*.5", sends the whole text to
                    // IPAddress.Parse, whose FormatException rejects it.
                    if (range.SkipWhile(c => c != '*').Any(c => Char.IsDigit(c)))
                    {
                        IPAddress.Parse(range);
                    }
                    // A prefix of fewer than four parts is completed with wildcards: "10.1.*" is
                    // "10.1.*.*".
                    for (int parts = range.Split('.').Length; parts < 4; ++parts)
                    {
                        range += ".*";
                    }
                    start = ToBytes(range.Replace('*', '0'));
                    end = ToBytes(range.Replace("*", "255"));
                    return;
                }

                // Anything else must be a single address, and the range is that one address.
                start = ToBytes(range);
                end = start;
            }
            finally
            {
                // Validate passes saveValues as false, so checking a value leaves the stored
                // bounds unchanged.
                if (saveValues && start != null && end != null)
                {
                    this.Start = start;
                    this.End = end;
                }
            }
        }

        private static byte[] ToBytes(string address)
        {
            return IPAddress.Parse(address).GetAddressBytes().SkipWhile(b => b == 0).ToArray();
        }

        private static byte[] MinValue(byte[] address, int mask)
        {
            // Keeps the first mask/8 bytes, clears the low bits of the next byte and zero-fills
            // the rest; for mask 20 the third byte 37 becomes 37 & 0xF0 = 32.
            return Mask(address, mask / 8, b => b & ((0xFF << (8 - (mask % 8)))), 0);
        }

        private static byte[] MaxValue(byte[] address, int mask)
        {
            // Same split as MinValue but sets the host bits; for mask 20 the third byte 32 becomes
            // 32 | 0x0F = 47 and the rest become 255.
            return Mask(address, mask / 8, b => b | (0xFF >> (mask % 8)), 0XFF);
        }

        /// <summary>
        /// When the mask covers every byte (wholeBytes equals the length), the address is copied
        /// unchanged.
        /// </summary>
        private static byte[] Mask(byte[] address, int wholeBytes, Func<byte,int> maskMiddle, byte fill)
        {
            byte[] ret = new byte[address.Length];
            Array.Copy(address, ret, wholeBytes);
            if (wholeBytes < ret.Length)
            {
                ret[wholeBytes] = (byte)maskMiddle(address[wholeBytes]);
                for (int i = wholeBytes+1; i < ret.Length; ++i)
                {
                    ret[i] = fill;
                }
            }
            return ret;
        }

        private static bool LessThanOrEqual(byte[] lhs, byte[] rhs)
        {
            // A shorter array counts as smaller, so [10,1] <= [10,2,3]; arrays of equal length are
            // compared byte by byte, and equal arrays count as less than or equal.
            if (lhs.Length > rhs.Length)
            {
                return false;
            }
            if (lhs.Length < rhs.Length)
            {
                return true;
            }
            for (int i = 0; i < lhs.Length; ++i)
            {
                if (lhs[i] != rhs[i])
                {
                    return lhs[i] < rhs[i];
                }
            }
            return true;
        }
    }
}
