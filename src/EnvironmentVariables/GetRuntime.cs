/*
 * Reads an environment variable from the chosen scope and stores its value in a workflow variable.
 * Unlike the other environment runtimes, it maps the scope itself with a switch on the lowercased
 * name instead of using RuntimeHelper. It then rejects a missing or empty value before calling
 * UpdateVariable.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Binders.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.EnvironmentVariables
{
    [ActivityRuntime(Executes = typeof(GetActivity))]
    public class GetRuntime : ActivityRuntime
    {        
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            var binder = args.Binder as GetBinder;

            string varName = binder.RName;

            string varScope = binder.EnvVarScope.ToString();

            string resultVariable = binder.RResultVariable;

            Progress = 30;

            Log(R.ActivityRunningEnvironmentVariablesGet, resultVariable, varName, varScope.ToLower());
            
            string value = string.Empty;

            Muffle(() =>
            {
                try
                {
                    // A scope name other than user, machine or process matches no case and leaves
                    // value empty, which the next check reports as NotFound.
                    switch (varScope.ToLower())
                    {
                        case "user":
                            value = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.User);
                            break;
                        case "machine":
                            value = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Machine);
                            break;
                        case "process":
                            value = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Process);
                            break;                                
                    }
                }
                catch (Exception ex)
                {
                    throw new ActivityException(EnvironmentVariablesError.GeneralError, R.ErrorEnvironmentError_f, ex.Message);
                }

            });

            Muffle(() =>
            {
                // GetEnvironmentVariable returns null for an absent variable; both null and ""
                // raise NotFound here.
                if (string.IsNullOrEmpty(value))
                    throw new ActivityException(EnvironmentVariablesError.NotFound, R.ErrorEnvironmentVariableNotFound);
            });
                
            // The result variable is written only once a non-empty value has been found.
            UpdateVariable(resultVariable, value);
        }        
    }
}
