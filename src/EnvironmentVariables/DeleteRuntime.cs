/*
 * Removes an environment variable from the chosen scope after confirming that it currently has a
 * value. The read, the existence check and the removal each run in a separate Muffle call.
 * Environment API exceptions are rethrown as ActivityException carrying GeneralError.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Binders.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.EnvironmentVariables
{
    [ActivityRuntime(Executes = typeof(DeleteActivity))]
    public class DeleteRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            var binder = args.Binder as DeleteBinder;

            string varName = binder.RName;

            string target = binder.EnvVarScope.ToString().ToLower();

            EnvironmentVariableTarget scope = RuntimeHelper.GetScopeFromString(target);

            Progress = 30;

            Log(R.ActivityRunningEnvironmentVariablesDelete, varName, target.ToLower());

            string currentValue = string.Empty;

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

            //If the variable value is null or empty - throw an error.
            Muffle(() => 
                {
                    // A variable that is absent (null) or empty is reported as NotFound instead of
                    // being treated as already deleted.
                    if (String.IsNullOrEmpty(currentValue))
                        throw new ActivityException(EnvironmentVariablesError.NotFound, R.ErrorEnvironmentVariableNotFound);
                });

            Progress = 90;
            //Delete the variable
            Muffle(() =>
                {
                    try
                    {
                        // Passing null as the value is how SetEnvironmentVariable removes a
                        // variable. For the user and machine scopes the removal is persisted in
                        // the registry; for process scope it lasts only for this process.
                        Environment.SetEnvironmentVariable(varName, null, scope);
                    }
                    catch (Exception ex)
                    {
                        throw new ActivityException(EnvironmentVariablesError.GeneralError, R.ErrorEnvironmentError_f, ex.Message);
                    }
                });
        }        
    }
}
