/*
 * Runs an update with a restart through a VelopackUpdater, with an optional parent window type.
 */
using System;

namespace Lornetec.CompareTool.Updater
{
	public interface IUpdateProgressDialogService
	{
		void UpdateAndRestart( VelopackUpdater updater, Type parentWindowType = null );
	}
}
