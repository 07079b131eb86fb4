/*
 * Translates each piece that SplitParameter takes from a '|'-separated parameter and follows every
 * translation with '|', so two pieces come back as "X|Y|" with a trailing separator.
 */
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class TranslateStringCommand : AbstractIPCCommand
	{
		private readonly ITranslationManager translationManager;

		public TranslateStringCommand()
		{
			translationManager = IocContainer.Get<ITranslationManager>();
		}

		public override string Execute(string[] parameters)
		{
			var result = string.Empty;

			var stringsToTranslate = SplitParameter(parameters[0], '|');

			foreach (var s in stringsToTranslate)
			{
				result += translationManager.Translate(s);
				result += "|";
			}

			return result;
		}

		public override string Caption
		{
			get { return string.Empty; }
		}

		public override bool IsEnabled(string[] parameters)
		{
			return false;
		}

		public override bool IsVisible(string[] parameters)
		{
			return false;
		}
	}
}
