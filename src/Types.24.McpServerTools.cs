/*
 * Defines immutable data shapes for tool servers and tool results, with value-based equality,
 * ordering and hashing. McpServerConfig pairs a name and a McpTransport with a timeout in seconds,
 * McpToolDefinition holds four strings describing one tool, and McpToolResult is a union of a
 * success payload or an error message. Records compare field by field in declaration order and
 * stop at the first difference, with strings ordered by ordinal code-unit comparison;
 * McpServerConfig hands its transport field to McpTransport's own comparison and equality. The
 * debug proxies only surface case fields to debugger views.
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
  public abstract partial class McpTransport : IEquatable<McpTransport>, IComparable, IComparable<McpTransport>, IStructuralEquatable, IStructuralComparable
  {
    /// <summary>
    /// Case of McpTransport carrying a single uri string; the constructor is internal, so code
    /// outside this assembly can't create one directly, and the debugger displays it through
    /// SseDebugTypeProxy.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof(SseDebugTypeProxy))]
    public class Sse : McpTransport
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _uri;
      [DebuggerNonUserCode]
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpTransport))]
      internal Sse(string _uri)
      {
        this._uri = _uri;
      }
      /// <summary>
      /// Metadata marks uri as field 0 of union case 1; SseDebugTypeProxy.uri carries the same
      /// mapping so both views line up.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public string uri
      {
        [DebuggerNonUserCode]
        get
        {
          return _uri;
        }
      }
    }

    /// <summary>
    /// Debugger view for the Stdio case, reading its internal _command and _args fields directly
    /// rather than through public properties.
    /// </summary>
    [SpecialName]
    internal class StdioDebugTypeProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Stdio _obj;
      [DebuggerNonUserCode]
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpTransport))]
      public StdioDebugTypeProxy(Stdio obj)
      {
        this._obj = obj;
      }
      /// <summary>
      /// command is field 0 of case 0, read straight from the Stdio instance's _command.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public string command
      {
        [DebuggerNonUserCode]
        get
        {
          return _obj._command;
        }
      }
      /// <summary>
      /// Mapped as field 1 of case 0, after command; it exposes the case's F# list of arguments as
      /// stored.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
      [DebuggerNonUserCode]
      public FSharpList<string> args
      {
        [DebuggerNonUserCode]
        get
        {
          return _obj._args;
        }
      }
    }

    /// <summary>
    /// Debugger view for Sse; it holds the instance it was given and reads _uri on each property
    /// access.
    /// </summary>
    [SpecialName]
    internal class SseDebugTypeProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Sse _obj;
      [DebuggerNonUserCode]
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpTransport))]
      public SseDebugTypeProxy(Sse obj)
      {
        this._obj = obj;
      }
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public string uri
      {
        [DebuggerNonUserCode]
        get
        {
          return _obj._uri;
        }
      }
    }
  }

  /// <summary>
  /// Record for one server entry; its public properties are read-only and the values come in
  /// through the constructor.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class McpServerConfig : IEquatable<McpServerConfig>, IComparable, IComparable<McpServerConfig>, IStructuralEquatable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string _name;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string Name
    {
      [DebuggerNonUserCode]
      get
      {
        return _name;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal McpTransport _transport;
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public McpTransport Transport
    {
      [DebuggerNonUserCode]
      get
      {
        return _transport;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int _timeoutSeconds;
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public int TimeoutSeconds
    {
      [DebuggerNonUserCode]
      get
      {
        return _timeoutSeconds;
      }
    }
    /// <summary>
    /// Stores the arguments as given with no checks: a null name or transport, or a zero or
    /// negative timeout, is accepted here.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpServerConfig))]
    public McpServerConfig(string name, McpTransport transport, int timeoutSeconds)
    {
      this._name = name;
      this._transport = transport;
      this._timeoutSeconds = timeoutSeconds;
    }
    /// <summary>
    /// "%+A" prints the record with its field names, the same structured text F# printf gives any
    /// record.
    /// </summary>
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<McpServerConfig, string>>(new PrintfFormat<FSharpFunc<McpServerConfig, string>, Unit, string, string, McpServerConfig>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Orders by name, then transport, then timeout, returning at the first nonzero step. Example:
    /// names "a" and "b" decide at once with a negative value; equal names and transports with
    /// timeouts 30 and 10 return 1.
    /// </summary>
    public int CompareTo(McpServerConfig obj)
    {
      if (this != (object)null)
      {
        if (obj != (object)null)
        {
          int num;
          // Ordinal comparison works on UTF-16 code units with no culture rules, so "Zeta" sorts
          // before "alpha" because 'Z' (90) is below 'a' (97).
          num = string.CompareOrdinal(this._name, obj._name);
          if (num < 0)
            return num;
          if (num > 0)
            return num;
          int num2;
          McpTransport transport = this._transport;
          McpTransport obj2 = obj._transport;
          // Transport ordering is delegated to McpTransport's own CompareTo, given F#'s generic
          // comparer.
          num2 = transport.CompareTo(obj2, LanguagePrimitives.GenericComparer);
          if (num2 < 0)
            return num2;
          if (num2 > 0)
            return num2;
          int num3 = this._timeoutSeconds;
          int num4 = obj._timeoutSeconds;
          // Each test yields 0 or 1, so the result is exactly -1, 0 or 1 and never overflows the
          // way num3 - num4 could for far-apart values.
          return (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        }
        // A non-null record sorts after null, and two nulls compare equal below.
        return 1;
      }
      if (obj != (object)null)
        return -1;
      return 0;
    }
    public int CompareTo(object obj)
    {
      // The cast throws InvalidCastException for a non-McpServerConfig argument; a null argument
      // passes the cast and returns 1 from the typed overload.
      return CompareTo((McpServerConfig)obj);
    }
    /// <summary>
    /// Same ordering as the typed overload, but the caller's comparer, not GenericComparer, is
    /// passed down to the transport; names and timeouts ignore it.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      McpServerConfig mcpServerConfig = (McpServerConfig)obj;
      if (this != (object)null)
      {
        if ((McpServerConfig)obj != (object)null)
        {
          int num = string.CompareOrdinal(this._name, mcpServerConfig._name);
          if (num < 0)
            return num;
          if (num > 0)
            return num;
          int num2;
          McpTransport transport = this._transport;
          McpTransport obj2 = mcpServerConfig._transport;
          num2 = transport.CompareTo(obj2, comp);
          if (num2 < 0)
            return num2;
          if (num2 > 0)
            return num2;
          int num3 = this._timeoutSeconds;
          int num4 = mcpServerConfig._timeoutSeconds;
          return (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        }
        return 1;
      }
      if ((McpServerConfig)obj != (object)null)
        return -1;
      return 0;
    }
    /// <summary>
    /// Folds the fields in reverse order, timeout first, through num = -1640531527 + (field + (num
    /// &lt;&lt; 6) + (num &gt;&gt; 2)). With num starting at 0 and a timeout of 30, the first step
    /// gives -1640531497, which then seeds the transport step.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != (object)null)
      {
        int num = 0;
        num = -1640531527 + (this._timeoutSeconds + ((num << 6) + (num >> 2)));
        // Only the transport receives comp; the name below uses string.GetHashCode, which in .NET
        // varies between processes, so these hashes should not be persisted.
        num = -1640531527 + (this._transport.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        // A null name contributes 0 rather than throwing.
        num = -1640531527 + ((this._name == (string)null ? 0 : this._name.GetHashCode()) + ((num << 6) + (num >> 2)));
        return num;
      }
      return 0;
    }
    /// <summary>
    /// Uses F#'s generic equality comparer for the transport part.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Equal only when name (ordinal string.Equals), transport (under comp) and timeout all match,
    /// checked in that order with an early false.
    /// </summary>
    public bool Equals(McpServerConfig obj, IEqualityComparer comp)
    {
      if (this != (object)null)
      {
        if (obj != (object)null)
        {
          if (string.Equals(this._name, obj._name))
          {
            McpTransport transport = this._transport;
            McpTransport obj2 = obj._transport;
            if (transport.Equals(obj2, comp))
              return this._timeoutSeconds == obj._timeoutSeconds;
            return false;
          }
          return false;
        }
        return false;
      }
      // When this is null, true only if obj is also null.
      return obj == null;
    }
    /// <summary>
    /// Any object that is not a McpServerConfig, including null, compares unequal.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      McpServerConfig mcpServerConfig = this;
      McpServerConfig mcpServerConfig2 = obj as McpServerConfig;
      if (mcpServerConfig2 != null)
        return mcpServerConfig.Equals(mcpServerConfig2, comp);
      return false;
    }
    /// <summary>
    /// Unlike the comparer overload, the transport is checked with its own Equals(McpTransport),
    /// with no comparer passed.
    /// </summary>
    public bool Equals(McpServerConfig obj)
    {
      if (this != (object)null)
      {
        if (obj != (object)null)
        {
          if (string.Equals(this._name, obj._name))
          {
            if (this._transport.Equals(obj._transport))
              return this._timeoutSeconds == obj._timeoutSeconds;
            return false;
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
    /// <summary>
    /// Objects of another type, or null, give false; otherwise this defers to the typed Equals.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      McpServerConfig mcpServerConfig = obj as McpServerConfig;
      if (mcpServerConfig != null)
        return Equals(mcpServerConfig);
      return false;
    }
  }

  /// <summary>
  /// Record describing one tool: its name, description, input schema string and a server name.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class McpToolDefinition : IEquatable<McpToolDefinition>, IComparable, IComparable<McpToolDefinition>, IStructuralEquatable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string _name;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string Name
    {
      [DebuggerNonUserCode]
      get
      {
        return _name;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string _description;
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public string Description
    {
      [DebuggerNonUserCode]
      get
      {
        return _description;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string _inputSchemaJson;
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public string InputSchemaJson
    {
      [DebuggerNonUserCode]
      get
      {
        return _inputSchemaJson;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string _serverName;
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public string ServerName
    {
      [DebuggerNonUserCode]
      get
      {
        return _serverName;
      }
    }
    /// <summary>
    /// Strings are stored unchanged; the schema text is not parsed or validated, and nulls are
    /// accepted.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpToolDefinition))]
    public McpToolDefinition(string name, string description, string inputSchemaJson, string serverName)
    {
      this._name = name;
      this._description = description;
      this._inputSchemaJson = inputSchemaJson;
      this._serverName = serverName;
    }
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<McpToolDefinition, string>>(new PrintfFormat<FSharpFunc<McpToolDefinition, string>, Unit, string, string, McpToolDefinition>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Compares name, description, schema text and server name in that order, ordinal each time;
    /// two tools with the same name are ordered only by the later fields.
    /// </summary>
    public int CompareTo(McpToolDefinition obj)
    {
      if (this != (object)null)
      {
        if (obj != (object)null)
        {
          int num;
          num = string.CompareOrdinal(this._name, obj._name);
          if (num < 0)
            return num;
          if (num > 0)
            return num;
          int num2 = string.CompareOrdinal(this._description, obj._description);
          if (num2 < 0)
            return num2;
          if (num2 > 0)
            return num2;
          int num3 = string.CompareOrdinal(this._inputSchemaJson, obj._inputSchemaJson);
          if (num3 < 0)
            return num3;
          if (num3 > 0)
            return num3;
          // The last step returns CompareOrdinal's raw value, which can be any negative or
          // positive int, not just -1 or 1, so callers should test only its sign.
          return string.CompareOrdinal(this._serverName, obj._serverName);
        }
        return 1;
      }
      if (obj != (object)null)
        return -1;
      return 0;
    }
    public int CompareTo(object obj)
    {
      return CompareTo((McpToolDefinition)obj);
    }
    /// <summary>
    /// The comparer argument is never consulted, since every field is a string compared ordinally;
    /// the result matches the typed overload.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      McpToolDefinition mcpToolDefinition = (McpToolDefinition)obj;
      if (this != (object)null)
      {
        if ((McpToolDefinition)obj != (object)null)
        {
          int num = string.CompareOrdinal(this._name, mcpToolDefinition._name);
          if (num < 0)
            return num;
          if (num > 0)
            return num;
          int num2 = string.CompareOrdinal(this._description, mcpToolDefinition._description);
          if (num2 < 0)
            return num2;
          if (num2 > 0)
            return num2;
          int num3 = string.CompareOrdinal(this._inputSchemaJson, mcpToolDefinition._inputSchemaJson);
          if (num3 < 0)
            return num3;
          if (num3 > 0)
            return num3;
          return string.CompareOrdinal(this._serverName, mcpToolDefinition._serverName);
        }
        return 1;
      }
      if ((McpToolDefinition)obj != (object)null)
        return -1;
      return 0;
    }
    /// <summary>
    /// Combines fields in reverse, server name first, with the same shift-and-add step as
    /// McpServerConfig; comp goes unused and null strings add 0.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != (object)null)
      {
        int num = 0;
        num = -1640531527 + ((this._serverName == (string)null ? 0 : this._serverName.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this._inputSchemaJson == (string)null ? 0 : this._inputSchemaJson.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this._description == (string)null ? 0 : this._description.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this._name == (string)null ? 0 : this._name.GetHashCode()) + ((num << 6) + (num >> 2)));
        return num;
      }
      return 0;
    }
    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// All four strings must match under ordinal string.Equals; comp is not used.
    /// </summary>
    public bool Equals(McpToolDefinition obj, IEqualityComparer comp)
    {
      if (this != (object)null)
      {
        if (obj != (object)null)
        {
          if (string.Equals(this._name, obj._name))
          {
            if (string.Equals(this._description, obj._description))
            {
              if (string.Equals(this._inputSchemaJson, obj._inputSchemaJson))
                return string.Equals(this._serverName, obj._serverName);
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
    public bool Equals(object obj, IEqualityComparer comp)
    {
      McpToolDefinition mcpToolDefinition = this;
      McpToolDefinition mcpToolDefinition2 = obj as McpToolDefinition;
      if (mcpToolDefinition2 != null)
        return mcpToolDefinition.Equals(mcpToolDefinition2, comp);
      return false;
    }
    public bool Equals(McpToolDefinition obj)
    {
      if (this != (object)null)
      {
        if (obj != (object)null)
        {
          if (string.Equals(this._name, obj._name))
          {
            if (string.Equals(this._description, obj._description))
            {
              if (string.Equals(this._inputSchemaJson, obj._inputSchemaJson))
                return string.Equals(this._serverName, obj._serverName);
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
    public sealed override bool Equals(object obj)
    {
      McpToolDefinition mcpToolDefinition = obj as McpToolDefinition;
      if (mcpToolDefinition != null)
        return Equals(mcpToolDefinition);
      return false;
    }
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilationMapping(SourceConstructFlags.SumType)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public abstract partial class McpToolResult : IEquatable<McpToolResult>, IComparable, IComparable<McpToolResult>, IStructuralEquatable, IStructuralComparable
  {
    /// <summary>
    /// The internal constructor keeps new cases to this assembly; callers build values through
    /// NewToolSuccess and NewToolError.
    /// </summary>
    [DebuggerNonUserCode]
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpToolResult))]
    internal McpToolResult()
    {
    }
    /// <summary>
    /// Wraps content in the ToolSuccess case, tag 0; the string is stored as given.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    [DebuggerNonUserCode]
    public static McpToolResult NewToolSuccess(string _content)
    {
      return new McpToolResult.ToolSuccess(_content);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsToolSuccess
    {
      [DebuggerNonUserCode]
      get
      {
        return this is McpToolResult.ToolSuccess;
      }
    }
    /// <summary>
    /// Wraps a message in the ToolError case, tag 1.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static McpToolResult NewToolError(string _message)
    {
      return new McpToolResult.ToolError(_message);
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsToolError
    {
      [DebuggerNonUserCode]
      get
      {
        return this is McpToolResult.ToolError;
      }
    }
    /// <summary>
    /// Tag is 1 for ToolError and 0 for anything else.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public int Tag
    {
      [DebuggerNonUserCode]
      get
      {
        int result;
        if (this is McpToolResult.ToolError)
          result = 1;
        else
          result = 0;
        return result;
      }
    }
    /// <summary>
    /// Shorter formatting used by the DebuggerDisplay attribute on this type.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<McpToolResult, string>>(new PrintfFormat<FSharpFunc<McpToolResult, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<McpToolResult, string>>(new PrintfFormat<FSharpFunc<McpToolResult, string>, Unit, string, string, McpToolResult>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Orders first by case tag, so a ToolSuccess sorts before any ToolError, then by ordinal
    /// comparison of the payload. Example: success "z" against error "a" gives 0 - 1 = -1 without
    /// looking at the strings.
    /// </summary>
    public int CompareTo(McpToolResult obj)
    {
      if (this != (object)null)
      {
        if (obj != (object)null)
        {
          int num;
          McpToolResult tag = this;
          int num2;
          // The tag is recomputed inline for each side rather than read through the Tag property;
          // the mapping is the same, 1 for ToolError, else 0.
          if (tag is McpToolResult.ToolError)
            num2 = 1;
          else
            num2 = 0;
          num = num2;
          int num3;
          McpToolResult tag2 = obj;
          int num4;
          if (tag2 is McpToolResult.ToolError)
            num4 = 1;
          else
            num4 = 0;
          num3 = num4;
          if (num == num3)
          {
            // Tags are equal here, so if this is ToolSuccess the cast of obj to ToolSuccess
            // matches; otherwise both are cast to ToolError.
            if (this is McpToolResult.ToolSuccess)
            {
              McpToolResult.ToolSuccess toolSuccess = (McpToolResult.ToolSuccess)this;
              McpToolResult.ToolSuccess toolSuccess2 = (McpToolResult.ToolSuccess)obj;
              return string.CompareOrdinal(toolSuccess._content, toolSuccess2._content);
            }
            McpToolResult.ToolError toolError = (McpToolResult.ToolError)this;
            McpToolResult.ToolError toolError2 = (McpToolResult.ToolError)obj;
            return string.CompareOrdinal(toolError._message, toolError2._message);
          }
          // Differing tags give 1 - 0 or 0 - 1, so the result is exactly 1 or -1 here.
          return num - num3;
        }
        return 1;
      }
      if (obj != (object)null)
        return -1;
      return 0;
    }
    public int CompareTo(object obj)
    {
      return CompareTo((McpToolResult)obj);
    }
    /// <summary>
    /// Repeats the typed ordering; the comparer is ignored because both payloads are strings
    /// compared ordinally. A null obj passes the cast and returns 1.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      McpToolResult mcpToolResult = (McpToolResult)obj;
      if (this != (object)null)
      {
        if ((McpToolResult)obj != (object)null)
        {
          int num;
          McpToolResult tag = this;
          int num2;
          if (tag is McpToolResult.ToolError)
            num2 = 1;
          else
            num2 = 0;
          num = num2;
          int num3;
          McpToolResult tag2 = mcpToolResult;
          int num4;
          if (tag2 is McpToolResult.ToolError)
            num4 = 1;
          else
            num4 = 0;
          num3 = num4;
          if (num == num3)
          {
            if (this is McpToolResult.ToolSuccess)
            {
              McpToolResult.ToolSuccess toolSuccess = (McpToolResult.ToolSuccess)this;
              McpToolResult.ToolSuccess toolSuccess2 = (McpToolResult.ToolSuccess)mcpToolResult;
              return string.CompareOrdinal(toolSuccess._content, toolSuccess2._content);
            }
            McpToolResult.ToolError toolError = (McpToolResult.ToolError)this;
            McpToolResult.ToolError toolError2 = (McpToolResult.ToolError)mcpToolResult;
            return string.CompareOrdinal(toolError._message, toolError2._message);
          }
          return num - num3;
        }
        return 1;
      }
      if ((McpToolResult)obj != (object)null)
        return -1;
      return 0;
    }
  }
  }
}
