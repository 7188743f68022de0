/*
 * Defines a three-case authentication requirement (no auth, bearer token, or an API key carried in
 * a named header) and a six-field result record for an agent task, both with structural equality,
 * hashing and ordering. The two bearer-free cases are shared singletons, while each API key value
 * is its own object holding the header name. Ordering of requirements goes by case first (NoAuth,
 * then BearerToken, then ApiKey) and then by ordinal header name. Task results compare field by
 * field in declaration order and hash the same fields in reverse order, so equal results always
 * hash alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
  public static partial class Types
  {
    /// <summary>
    /// Closed set of requirement kinds; the internal constructor keeps new cases from being derived
    /// outside this assembly, so the subclasses declared here are the whole set the tag logic below
    /// has to handle.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class AuthRequirement : IEquatable<AuthRequirement>, IStructuralEquatable, IComparable<AuthRequirement>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// No state lives here; each case subclass carries its own data, and only ApiKey has any.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AuthRequirement))]
      [DebuggerNonUserCode]
      internal AuthRequirement()
      {
      }

      /// <summary>
      /// One shared instance serves every NoAuth value, so two NoAuth values are the same object
      /// and also compare equal through Equals.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly AuthRequirement _unique_NoAuth = new _NoAuth();

      /// <summary>
      /// Returns the shared instance rather than allocating, so callers may also test NoAuth by
      /// reference.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static AuthRequirement NoAuth
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get
        {
          return _unique_NoAuth;
        }
      }

      /// <summary>
      /// Type test on the concrete case class; equivalent to checking that Tag is 0.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsNoAuth
      {
        [DebuggerNonUserCode]
        get
        {
          return this is _NoAuth;
        }
      }

      /// <summary>
      /// Case class with no fields; its debugger proxy and display string come from the attributes
      /// rather than from members.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(NoAuthDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class _NoAuth : AuthRequirement
      {
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AuthRequirement))]
        [DebuggerNonUserCode]
        internal _NoAuth() { }
      }

      /// <summary>
      /// Shared singleton for BearerToken, built the same way as the NoAuth one, so all bearer
      /// values are one object.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly AuthRequirement _unique_BearerToken = new _BearerToken();

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static AuthRequirement BearerToken
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        get
        {
          return _unique_BearerToken;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsBearerToken
      {
        [DebuggerNonUserCode]
        get
        {
          return this is _BearerToken;
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(BearerTokenDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class _BearerToken : AuthRequirement
      {
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AuthRequirement))]
        [DebuggerNonUserCode]
        internal _BearerToken() { }
      }

      /// <summary>
      /// Factory for the only case that carries data; each call allocates a new ApiKey, and the
      /// header name is stored as given, null included.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      public static AuthRequirement NewApiKey(string _headerName)
      {
        return new ApiKey(_headerName);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsApiKey
      {
        [DebuggerNonUserCode]
        get
        {
          return this is ApiKey;
        }
      }

      /// <summary>
      /// Public so callers can cast to it and read headerName; its constructor is internal, so
      /// NewApiKey is the way to create one.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(ApiKeyDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class ApiKey : AuthRequirement
      {
        /// <summary>
        /// Backing store read directly by the equality, hashing and ordering members below, which
        /// compare it ordinally and case-sensitively.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _headerName;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AuthRequirement))]
        [DebuggerNonUserCode]
        internal ApiKey(string _headerName)
        {
          this._headerName = _headerName;
        }

        /// <summary>
        /// Read-only view of the header name; the value cannot change after construction, which
        /// keeps hash codes stable.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public string headerName
        {
          [DebuggerNonUserCode]
          get
          {
            return _headerName;
          }
        }
      }

      /// <summary>
      /// Case number: 0 for NoAuth, 1 for BearerToken, 2 for ApiKey, matching the numbers on the
      /// case attributes and the order used by CompareTo.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          // Anything that is neither ApiKey nor BearerToken falls through to 0, which in this
          // closed set can only be NoAuth.
          return this is ApiKey ? 2 : this is _BearerToken ? 1 : 0;
        }
      }

      /// <summary>
      /// Feeds the DebuggerDisplay attribute on this type and its cases, giving a debugger a
      /// printed form of the value.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        // The "%+0.8A" format prints the value structurally with limited depth, so the debugger
        // row stays short.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AuthRequirement, string>>(
                  new PrintfFormat<FSharpFunc<AuthRequirement, string>, Unit, string, string>("%+0.8A")
                ).Invoke(this);
      }

      /// <summary>
      /// Structured print of the case, e.g. an API key prints its case name together with its
      /// header name field.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AuthRequirement, string>>(
                  new PrintfFormat<FSharpFunc<AuthRequirement, string>, Unit, string, string, AuthRequirement>("%+A")
                ).Invoke(this);
      }

      /// <summary>
      /// Orders first by case and then, for two API keys, by header name; a null argument sorts
      /// before any value, so a non-null value compared with null returns 1.
      /// </summary>
      public int CompareTo(AuthRequirement obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Recomputes the case number inline with the same mapping as Tag: NoAuth 0,
            // BearerToken 1, otherwise 2.
            int h = this is _NoAuth ? 0 : this is _BearerToken ? 1 : 2;
            int thisTag = h;
            int h2 = obj is _NoAuth ? 0 : obj is _BearerToken ? 1 : 2;
            int tag = h2;
            // Only two API keys have data to compare; matching NoAuth or BearerToken values fall
            // through to return 0.
            if (thisTag == tag)
            {
              if (this is _NoAuth)
              {
                _NoAuth thisDU = (_NoAuth)this;
                _NoAuth other = (_NoAuth)(object)obj;
              }
              else
              {
                if (this is _BearerToken)
                {
                  _BearerToken thisDU = (_BearerToken)this;
                  _BearerToken other = (_BearerToken)(object)obj;
                }
                else
                {
                  ApiKey thisDU = (ApiKey)this;
                  ApiKey other = (ApiKey)(object)obj;
                  IComparer GenericComparer = LanguagePrimitives.GenericComparer;
                  // Ordinal comparison: for headers "X-Key" and "x-key" the result is negative
                  // because 'X' (88) sorts before 'x' (120); a null header sorts before any
                  // non-null one.
                  return string.CompareOrdinal(thisDU._headerName, other._headerName);
                }
              }

              return 0;
            }
            else
            {
              // The difference of tags is only meaningful by sign: NoAuth against ApiKey gives 0 -
              // 2 = -2, so callers must test for less than zero rather than for -1.
              return thisTag - tag;
            }
          }
          else
          {
            return 1;
          }
        }
        else if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// A null argument casts to null and yields 1; an object of another type makes the cast throw
      /// InvalidCastException.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((AuthRequirement)obj);
      }

      /// <summary>
      /// Structural comparison entry point; the comparer passed in is not consulted, so the result
      /// always matches CompareTo(AuthRequirement).
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        AuthRequirement other = (AuthRequirement)obj;
        if (this != null)
        {
          if ((AuthRequirement)obj != null)
          {
            int tag = this is _NoAuth ? 0 : this is _BearerToken ? 1 : 2;
            int tag2 = other is _NoAuth ? 0 : other is _BearerToken ? 1 : 2;
            if (tag == tag2)
            {
              if (this is _NoAuth)
              {
                _NoAuth thisDU = (_NoAuth)this;
                _NoAuth otherDU = (_NoAuth)(object)other;
              }
              else
              {
                if (this is _BearerToken)
                {
                  _BearerToken thisDU = (_BearerToken)this;
                  _BearerToken otherDU = (_BearerToken)(object)other;
                }
                else
                {
                  ApiKey thisDU = (ApiKey)this;
                  ApiKey otherDU = (ApiKey)(object)other;
                  // Header names are compared ordinally here too, keeping this overload consistent
                  // with the typed CompareTo.
                  return string.CompareOrdinal(thisDU._headerName, otherDU._headerName);
                }
              }

              return 0;
            }
            else
            {
              return tag - tag2;
            }
          }
          else
            return 1;
        }
        else if ((AuthRequirement)obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Hash that agrees with Equals: NoAuth gives 0, BearerToken gives 1, and an API key mixes
      /// its header's string hash with a seed of 2; the comparer is not used.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          if (this is ApiKey)
          {
            ApiKey thisDU = (ApiKey)(object)this;
            int num = 2;
            // With num = 2 the shift term is (2 << 6) + (2 >> 2) = 128 + 0, so the result is
            // -1640531527 + h + 128, where h is the header's string hash, or 0 for a null header.
            num = -1640531527 + ((thisDU._headerName != null) ? thisDU._headerName.GetHashCode() : 0) + ((num << 6) + (num >> 2));
            return num;
          }

          // Singleton cases return their tag as the hash, matching the equal-means-same-instance
          // rule for those cases.
          return this is _BearerToken ? 1 : 0;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Sealed so every case uses the same hash rule, which Dictionary and HashSet rely on to be
      /// consistent with Equals.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Equal only when both values are the same case and, for API keys, the header names match
      /// exactly; a null argument gives false.
      /// </summary>
      public bool Equals(AuthRequirement obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int h = this is _NoAuth ? 0 : this is _BearerToken ? 1 : 2;
            int tag = h;
            int h2 = obj is _NoAuth ? 0 : obj is _BearerToken ? 1 : 2;
            int tag2 = h2;
            if (tag == tag2)
            {
              if (this is _NoAuth)
              {
                _NoAuth thisDU = (_NoAuth)this;
                _NoAuth otherDU = (_NoAuth)(object)obj;
              }
              else
              {
                if (this is _BearerToken)
                {
                  _BearerToken thisDU = (_BearerToken)this;
                  _BearerToken otherDU = (_BearerToken)(object)obj;
                }
                else
                {
                  ApiKey thisDU = (ApiKey)this;
                  ApiKey otherDU = (ApiKey)(object)obj;
                  // string.Equals here is ordinal and case-sensitive, so "X-Key" and "x-key" count
                  // as different requirements, matching the ordinal hash and ordering.
                  return string.Equals(thisDU._headerName, otherDU._headerName);
                }
              }

              return true;
            }
            else
            {
              return false;
            }
          }
          else
            return false;
        }
        else if (obj != null)
        {
          return false;
        }
        else
        {
          return true;
        }
      }

      /// <summary>
      /// Any object that is not an AuthRequirement, null included, returns false instead of
      /// throwing.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        AuthRequirement thisDU = this;
        AuthRequirement thatDU = obj as AuthRequirement;
        if (thatDU != null)
        {
          return thisDU.Equals(thatDU, comp);
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Same case-then-header rule as the comparer overload, used by IEquatable and by the object
      /// overload below.
      /// </summary>
      public bool Equals(AuthRequirement obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int h = this is _NoAuth ? 0 : this is _BearerToken ? 1 : 2;
            int tag = h;
            int h2 = obj is _NoAuth ? 0 : obj is _BearerToken ? 1 : 2;
            int tag2 = h2;
            if (tag == tag2)
            {
              if (this is _NoAuth)
              {
                _NoAuth thisDU = (_NoAuth)this;
                _NoAuth otherDU = (_NoAuth)(object)obj;
              }
              else
              {
                if (this is _BearerToken)
                {
                  _BearerToken thisDU = (_BearerToken)this;
                  _BearerToken otherDU = (_BearerToken)(object)obj;
                }
                else
                {
                  ApiKey thisDU = (ApiKey)this;
                  ApiKey otherDU = (ApiKey)(object)obj;
                  return string.Equals(thisDU._headerName, otherDU._headerName);
                }
              }

              return true;
            }
            else
            {
              return false;
            }
          }
          else
            return false;
        }
        else if (obj != null)
        {
          return false;
        }
        else
        {
          return true;
        }
      }

      /// <summary>
      /// Sealed override so collections and == on object use structural equality rather than
      /// reference equality.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        AuthRequirement thisDU = this;
        AuthRequirement thatDU = obj as AuthRequirement;
        if (thatDU != null)
        {
          return thisDU.Equals(thatDU);
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Debugger proxy for NoAuth; it only holds the instance, since that case has nothing to
      /// show.
      /// </summary>
      [SpecialName]
      internal class NoAuthDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal _NoAuth _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AuthRequirement))]
        [DebuggerNonUserCode]
        public NoAuthDebugView(_NoAuth obj)
        {
          _obj = obj;
        }
      }

      [SpecialName]
      internal class BearerTokenDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal _BearerToken _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AuthRequirement))]
        [DebuggerNonUserCode]
        public BearerTokenDebugView(_BearerToken obj)
        {
          _obj = obj;
        }
      }

      /// <summary>
      /// Debugger proxy that shows the API key's header name as its one visible member.
      /// </summary>
      [SpecialName]
      internal class ApiKeyDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ApiKey _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AuthRequirement))]
        [DebuggerNonUserCode]
        public ApiKeyDebugView(ApiKey obj)
        {
          _obj = obj;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public string headerName
        {
          [DebuggerNonUserCode]
          get
          {
            return _obj._headerName;
          }
        }
      }
    }

    public sealed partial class AgentTaskResult : IEquatable<AgentTaskResult>, IStructuralEquatable, IComparable<AgentTaskResult>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Stores the six values as given with no checks; results are compared and hashed on exactly
      /// these fields.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AgentTaskResult))]
      public AgentTaskResult(string taskId, string agentId, AgentTaskStatus status, string output, FSharpList<Artifact> artifacts, TimeSpan duration)
      {
        _taskId = taskId;
        _agentId = agentId;
        _status = status;
        _output = output;
        _artifacts = artifacts;
        _duration = duration;
      }

      /// <summary>
      /// Structured print listing each field with its value, using the same "%+A" format as the
      /// requirement type.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AgentTaskResult, string>>(
                  new PrintfFormat<FSharpFunc<AgentTaskResult, string>, Unit, string, string, AgentTaskResult>("%+A")
                ).Invoke(this);
      }

      /// <summary>
      /// Lexicographic order over the fields in the order task id, agent id, status, output,
      /// artifacts and duration; the first unequal field decides, so results with task ids "a" and
      /// "b" order as "a" first whatever the rest holds.
      /// </summary>
      public int CompareTo(AgentTaskResult obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int num;
            int num2;
            // Task and agent ids and output use ordinal comparison, so uppercase letters sort
            // before lowercase and a null string sorts before any non-null one.
            if ((num = string.CompareOrdinal(_taskId, obj._taskId)) != 0)
              return num;

            if ((num = string.CompareOrdinal(_agentId, obj._agentId)) != 0)
              return num;

            IComparer GenericComparer = LanguagePrimitives.GenericComparer;
            // Status is compared through its own structural comparison, so its case order decides
            // ties on ids.
            if ((num = _status.CompareTo(obj._status, GenericComparer)) != 0)
              return num;

            GenericComparer = LanguagePrimitives.GenericComparer;
            if ((num = string.CompareOrdinal(_output, obj._output)) != 0)
              return num;

            GenericComparer = LanguagePrimitives.GenericComparer;
            // The artifact list is compared element by element with the generic comparer, and a
            // shorter list that is a prefix of a longer one sorts first.
            if ((num2 = _artifacts.CompareTo(obj._artifacts, GenericComparer)) != 0)
              return num2;

            // Duration is the final tie-break: a shorter time span sorts first, and equal
            // durations make the whole comparison return 0.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, _duration, obj._duration);
          }
          else
          {
            // A non-null result sorts after null.
            return 1;
          }
        }
        else if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// A null argument casts to null and gives 1; an object of another type makes the cast throw
      /// InvalidCastException.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((AgentTaskResult)obj);
      }

      /// <summary>
      /// Same field order as the typed CompareTo, but the caller's comparer is passed on to status,
      /// artifacts and duration while the strings stay ordinal.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        AgentTaskResult obj2 = (AgentTaskResult)obj;
        if (this != null)
        {
          if ((AgentTaskResult)obj != null)
          {
            int num;
            int num2;
            if ((num = string.CompareOrdinal(_taskId, obj2._taskId)) != 0)
              return num;

            if ((num = string.CompareOrdinal(_agentId, obj2._agentId)) != 0)
              return num;

            // Only these nested comparisons take the supplied comparer, so a custom comparer can
            // change how statuses and artifacts order but not how ids or output order.
            if ((num = _status.CompareTo(obj2._status, comp)) != 0)
              return num;

            if ((num = string.CompareOrdinal(_output, obj2._output)) != 0)
              return num;

            if ((num2 = _artifacts.CompareTo(obj2._artifacts, comp)) != 0)
              return num2;

            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _duration, obj2._duration);
          }
          else
          {
            return 1;
          }
        }
        else if ((AgentTaskResult)obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Hashes the fields in reverse of the comparison order, from duration down to task id, each
      /// step adding the constant, the field's hash and a shifted copy of the running value.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;

          // Starting from num = 0 the shift term is 0, so the first value is just -1640531527 plus
          // the duration's hash.
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _duration) + ((num << 6) + (num >> 2));

          num = -1640531527 + _artifacts.GetHashCode(comp) + ((num << 6) + (num >> 2));

          // A null output adds 0, so results that differ only in null versus empty output usually
          // still hash apart, since the empty string has its own hash.
          num = -1640531527 + (((_output != null) ? _output.GetHashCode() : 0) + ((num << 6) + (num >> 2)));

          num = -1640531527 + _status.GetHashCode(comp) + ((num << 6) + (num >> 2));

          num = -1640531527 + (((_agentId != null) ? _agentId.GetHashCode() : 0) + ((num << 6) + (num >> 2)));

          // The task id is mixed in last, which lets it shift every earlier field's contribution
          // through the (num << 6) + (num >> 2) term.
          num = -1640531527 + (((_taskId != null) ? _taskId.GetHashCode() : 0) + ((num << 6) + (num >> 2)));

          return num;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Sealed override using the default F# equality comparer, so it agrees with the
      /// parameterless Equals used by dictionaries and sets.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Checks fields in the same order as CompareTo and stops at the first mismatch; a null
      /// argument gives false.
      /// </summary>
      public bool Equals(AgentTaskResult obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (string.Equals(_taskId, obj._taskId))
            {
              if (string.Equals(_agentId, obj._agentId))
              {
                if (_status.Equals(obj._status, comp))
                {
                  if (string.Equals(_output, obj._output))
                  {
                    if (_artifacts.Equals(obj._artifacts, comp))
                    {
                      // Duration equality goes through the supplied comparer, as do status and
                      // artifacts, while the strings are compared ordinally.
                      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _duration, obj._duration);
                    }
                    else
                    {
                      return false;
                    }
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
            return false;
        }
        else if (obj != null)
        {
          return false;
        }
        else
        {
          return true;
        }
      }

      /// <summary>
      /// Any object that is not an AgentTaskResult, null included, returns false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        AgentTaskResult thisOb = this;
        AgentTaskResult thatOb = obj as AgentTaskResult;
        if (thatOb != null)
        {
          return thisOb.Equals(thatOb, comp);
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Equality without a comparer, used by IEquatable and the object override; strings compare
      /// ordinally and case-sensitively.
      /// </summary>
      public bool Equals(AgentTaskResult obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (string.Equals(_taskId, obj._taskId))
            {
              if (string.Equals(_agentId, obj._agentId))
              {
                if (_status.Equals(obj._status))
                {
                  if (string.Equals(_output, obj._output))
                  {
                    // Artifacts and duration use the F# equivalence-relation equality, which
                    // treats floating NaN values as equal to themselves so the relation stays
                    // reflexive.
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_artifacts, obj._artifacts))
                    {
                      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_duration, obj._duration);
                    }
                    else
                    {
                      return false;
                    }
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
            return false;
        }
        else if (obj != null)
        {
          return false;
        }
        else
        {
          return true;
        }
      }

      /// <summary>
      /// Sealed override so collections and equality on object use these field comparisons instead
      /// of reference identity.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        AgentTaskResult thisOb = this;
        AgentTaskResult thatOb = obj as AgentTaskResult;
        if (thatOb != null)
        {
          return thisOb.Equals(thatOb);
        }
        else
        {
          return false;
        }
      }
    }
  }
}
