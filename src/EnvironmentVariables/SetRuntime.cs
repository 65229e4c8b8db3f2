/*
 * Writes an environment variable in the chosen scope, refusing to replace an existing non-empty
 * value unless the binder's Overwrite flag is set. The current value is read first and checked
 * against Overwrite, and then the new value is written. Each stage runs in its own Muffle call,
 * and environment API failures become ActivityException with GeneralError.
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
    [ActivityRuntime(Executes = typeof(SetActivity))]
    public class SetRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            var binder = args.Binder as SetBinder;

            string varName = binder.RName;
            
            string target = binder.EnvVarScope.ToString().ToLower();

            string newValue = binder.Value;

            Progress = 30;           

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
            
            //check if the variable exists. If it does, and we are not overwriting it, throw an exception.
            Muffle(() => 
                {                    
                    // A missing or empty current value lets the write proceed whatever Overwrite
                    // says. A non-empty value with Overwrite false raises AlreadyExists. A
                    // non-empty value with Overwrite true is replaced.
                    if (!String.IsNullOrEmpty(currentValue))
                    { 
                        if(!binder.Overwrite)
                        throw new ActivityException(EnvironmentVariablesError.AlreadyExists, R.ErrorEnvironmentVariableExists);
                    }
                });

            Progress = 90;
            Log(R.ActivityRunningEnvironmentVariablesSet, varName, target.ToLower(), newValue);
                        
            Muffle(() =>
            {
                try
                {                    
                    // SetEnvironmentVariable treats a null or empty value as a request to delete,
                    // so an empty Value removes the variable instead of storing an empty string.
                    Environment.SetEnvironmentVariable(varName, newValue, scope);
                }
                catch (Exception ex)
                {
                    throw new ActivityException(EnvironmentVariablesError.GeneralError, R.ErrorEnvironmentError_f, ex.Message);
                }
            });
        }        
    }
}
