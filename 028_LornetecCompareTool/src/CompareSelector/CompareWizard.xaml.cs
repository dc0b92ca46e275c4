/*
 * Creates the wizard view by giving the root wizard a resolver that maps a type to a view, then
 * binding the view model.
 */
using System;
using System.Windows.Controls;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.MvvmWizard.Controls;

namespace Lornetec.CompareTool.CompareSelector;

public partial class CompareWizard
{
    public CompareWizard(CompareWizardViewModel vm, Func<Type, object> viewResolver)
    {
        InitializeComponent();
        RootWizard.ViewResolver = viewResolver;
        DataContext = vm;
    }
}

/// <summary>
/// Message records that carry step changes and tab-header updates.
/// </summary>
public record WizardStepChangedMessage(TabId Id, string Header, string Icon);
public record UpdateTabHeaderForViewMessage(object View, string NewHeader, string NewIcon);
