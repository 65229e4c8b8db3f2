/*
 * Maps a scope name to an EnvironmentVariableTarget for the environment variable activities.
 */
using System;
using AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.EnvironmentVariables
{
  public static class RuntimeHelper
  {
    public static EnvironmentVariableTarget GetScopeFromString(string varScope)
    {
      EnvironmentVariableTarget variableTarget = EnvironmentVariableTarget.User;
      // A null scope keeps the User default. Matching is exact and case-sensitive, so "Machine" or
      // " user" reaches the default branch and throws InvalidScope.
      if (varScope != null)
      {
        switch (varScope)
        {
          case "user":
            variableTarget = EnvironmentVariableTarget.User;
            break;
          case "machine":
            variableTarget = EnvironmentVariableTarget.Machine;
            break;
          case "process":
            variableTarget = EnvironmentVariableTarget.Process;
            break;
          default:
            throw new ActivityException(EnvironmentVariablesError.InvalidScope, R.ErrorEnvironmentVariableInvalidScope_f, varScope);
        }
      }
      return variableTarget;
    }
  }
}
