/*
 * The value kinds a setting can hold: Bool 0, String 1 and Int32 2.
 */
using System;

namespace Melnoro.CfgFiles.Common.Wrappers.MelnoroProject
{
  public enum ConfigurationTypeValue
  {
    Bool,
    String,
    Int32
  }
}
