/*
 * Save migration contracts: an ID and a Migrate step, specialised by a Version or by a from-to
 * edition pair.
 */
using System;

namespace SaveSystem.Migration
{
	public interface IMigration
	{
		string ID { get; }

		
		bool Migrate(SaveFileController saveFileController);
	}

	public interface IVersionMigration : IMigration
	{
		Version Version { get; }
	}

	public interface IEditionMigration : IMigration
	{
		EditionType FromEdition { get; }
		EditionType ToEdition { get; }
	}
}
