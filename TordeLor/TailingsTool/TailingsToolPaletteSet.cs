/*
 * Docks the tailings tool palette. The palette set builds a TailingsToolViewModel, passes it to
 * the user control as its data context, and disposes it on close while a document is active. The
 * view model exposes FieldName with change notice and a command that wraps TemplateMainExecution.
 * RefreshPalette and TemplateMainExecution have empty bodies.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.Windows;
using TordeLor_;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Shell;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using TordeLor.DataDriveSections.ViewModel;
using TordeLor.DataDriveSections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;

namespace TordeLor.TailingsTool;

#region Main Palette
internal class TailingsToolPaletteSet : PaletteSetWithCloseEvent
{
	TailingsToolUserControl userControl;
	TailingsToolViewModel viewModel;
	public TailingsToolPaletteSet() : base("Tailings Tool", "CYVOTOR_TAILINGSTOOL", new Guid("{759977A4-482C-4f40-B8D0-820EBA002DB5}"))
	{
		Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton
		| PaletteSetStyles.ShowCloseButton;
		MinimumSize = new System.Drawing.Size(250, 150);
		if (viewModel == null) viewModel = new TailingsToolViewModel();
		if (userControl == null) userControl = new TailingsToolUserControl(viewModel);
		AddVisual("TailingsTool", userControl);
	}
	protected override void OnPaletteSetClosed()
	{
		if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
		{
			viewModel.Dispose();
		}
	}
}
#endregion
#region UserControl
/// <summary>
/// Interaction logic for TailingsToolUserControl.xaml
/// </summary>
public partial class TailingsToolUserControl : System.Windows.Controls.UserControl
{
	public TailingsToolUserControl(TailingsToolViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}
}
#endregion
#region ViewModel section
public class TailingsToolViewModel : PaletteViewModel, IDisposable
{
	private string fieldName;

	public TailingsToolViewModel()
	{
	}

	public string FieldName
	{
		get { return fieldName; }
		set { SetProperty(ref fieldName, value); }
	}
	
	public override void RefreshPalette()
	{
	}
	/// <summary>
	/// Each read creates a new RelayCommand.
	/// </summary>
	public CommunityToolkit.Mvvm.Input.RelayCommand TemplateMainExecutionCommand => new(TemplateMainExecution);
	
	internal void TemplateMainExecution()
	{
		
	}
	/// <summary>
	/// This explicit implementation runs only when called through an IDisposable reference. The
	/// palette set's viewModel.Dispose() call binds to the inherited Dispose instead. Both paths
	/// end in the base Dispose.
	/// </summary>
	void IDisposable.Dispose()
	{

		base.Dispose();
	}
}
#endregion
