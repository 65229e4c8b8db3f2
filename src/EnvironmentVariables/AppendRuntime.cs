/*
 * Appends text to an existing environment variable in the chosen scope. The variable is read and
 * rejected if it is absent or empty. Otherwise the new text is concatenated onto it, the result is
 * written back to the same scope, and it is copied into the workflow's result variable. Each stage
 * runs in its own Muffle call, and exceptions from the environment API are rethrown as
 * ActivityException with GeneralError.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Binders.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Utilities.WinApi;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.EnvironmentVariables
{
    [ActivityRuntime(Executes = typeof(AppendActivity))]
    public class AppendRuntime : ActivityRuntime
    {                
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            var binder = args.Binder as AppendBinder;

            string varName = binder.RName;

            // The scope's name is lowercased here and then turned back into an
            // EnvironmentVariableTarget by RuntimeHelper.GetScopeFromString.
            string target = binder.EnvVarScope.ToString().ToLower();

            string valueToAppend = binder.Value;

            Progress = 30;

            Log(R.ActivityRunningEnvironmentVariablesAppend, valueToAppend, varName, target.ToLower());

            string currentValue = string.Empty;

            EnvironmentVariableTarget scope = RuntimeHelper.GetScopeFromString(target);

            // get the current value
            Muffle(() =>
            {
                try
                {
                    currentValue = Environment.GetEnvironmentVariable(varName, scope);
                }
                catch (Exception ex)
                {
                    throw new ActivityException(EnvironmentVariablesError.GeneralError, R.ErrorEnvironmentError_f, ex.Message);
                }
            });

            Progress = 60;

            //If the variable value is null or empty - throw an error.
            Muffle(() =>
            {
                // GetEnvironmentVariable returns null for a missing variable, so this check means
                // Append cannot create a variable; both absent and empty values raise NotFound.
                if (String.IsNullOrEmpty(currentValue))
                    throw new ActivityException(EnvironmentVariablesError.NotFound, R.ErrorEnvironmentVariableNotFound);
            });

            // No separator is inserted: "C:\Tools" plus ";C:\Bin" gives "C:\Tools;C:\Bin", so any
            // delimiter has to be part of the appended value.
            string newValue = currentValue + valueToAppend;

            Muffle(() =>
            {
                try
                {                    
                    Environment.SetEnvironmentVariable(varName, newValue, scope);
                    // The result variable is updated only after the write succeeds, and a failure
                    // inside UpdateVariable is reported as the same GeneralError.
                    string resultVariable = binder.RResultVariable;
                    UpdateVariable(resultVariable, newValue);
                }
                catch (Exception ex)
                {
                    throw new ActivityException(EnvironmentVariablesError.GeneralError, R.ErrorEnvironmentError_f, ex.Message);
                }
            });
        }        
    }
}
