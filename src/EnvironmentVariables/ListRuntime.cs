/*
 * Lists every environment variable in the chosen scope into a two-column dataset, VarName and
 * VarValue, stored under the output dataset name from the binder. The variables are fetched inside
 * Muffle, copied row by row, and then handed to CreateDataset.
 */
using System;
using System.Collections.Generic;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Binders.EnvironmentVariables;
using AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables;
using AutoMate.Resources.Plugins.SystemPlugin;
using System.Collections;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.EnvironmentVariables
{
    [ActivityRuntime(Executes = typeof(ListActivity))]

    public class ListRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            var binder = args.Binder as ListBinder;

            string target = binder.EnvVarScope.ToString().ToLower();

            string outputDataset = binder.RResultDataset;

            Progress = 30;

            Log(R.ActivityRunningEnvironmentVariablesList, outputDataset, target.ToLower());

            IDictionary variablesList = null;

            EnvironmentVariableTarget scope = RuntimeHelper.GetScopeFromString(target);            

            //get the list of variables
            Muffle(() => 
            {
                try
                {
                    // GetEnvironmentVariables returns a non-generic IDictionary, which is why the
                    // entries are enumerated as DictionaryEntry below.
                    variablesList = Environment.GetEnvironmentVariables(scope);
                }
                catch (Exception ex)
                {
                    throw new ActivityException(EnvironmentVariablesError.GeneralError, R.ErrorEnvironmentError_f, ex.Message);
                }
            });            
            
            Progress = 50;

            Plugins.Types.DataSet output = new Plugins.Types.DataSet(new string[] { "VarName", "VarValue" });

            // If the fetch produced no dictionary, or the scope has no variables, the dataset is
            // still created with its two columns and zero rows.
            if (variablesList != null)
            {
                foreach (DictionaryEntry var in variablesList)
                {
                    // Rows follow the dictionary's enumeration order, which is not sorted by name.
                    output.Rows.Add(output.CreateRow(var.Key, var.Value));
                }
            }

            Progress = 70;

            CreateDataset(outputDataset, output);

            Progress = 90;
        }        
    }
}
