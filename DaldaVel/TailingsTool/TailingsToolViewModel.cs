/*
 * View model for the tailings palette, holding one bindable FieldName, a RefreshPalette override
 * that does nothing, and a command bound to an empty TemplateMainExecution method.
 */
using LanleLin;
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Autodesk.AutoCAD.Windows;


namespace DaldaVel.TailingsTool
{
    // A ViewModel that Supports INotifyPropertyChanged for a group of fields
	public class TailingsToolViewModel : PaletteViewModel, IDisposable
	{
		private string fieldName;
		public string FieldName { get => fieldName; set => SetProperty(ref fieldName, value); }

		public override void RefreshPalette()
		{
			return;
		}

		
		/// <summary>
		/// Each read returns a new RelayCommand around TemplateMainExecution, which performs no
		/// action.
		/// </summary>
		public RelayCommand TemplateMainExecutionCommand => new RelayCommand(TemplateMainExecution);
		internal void TemplateMainExecution()
		{
		}
		/// <summary>
		/// An explicit implementation cannot call itself by simple name, so this call reaches a
		/// Dispose declared outside this class.
		/// </summary>
		void IDisposable.Dispose() => Dispose();
	}
}
