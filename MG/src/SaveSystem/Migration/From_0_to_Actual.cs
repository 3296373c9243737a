/*
 * Migration whose target is the running application version; it deletes all saved data and reports
 * success.
 */
using System;
using UnityEngine;

namespace SaveSystem.Migration
{
	public class From_0_to_Actual : AVersionMigration
	{
		public override Version Version => new Version(Application.version);

		public override bool Migrate(SaveFileController saveFileController)
		{
			saveFileController.DeleteAll();
			return true;
		}
	}
}
