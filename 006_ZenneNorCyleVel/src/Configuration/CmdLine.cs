/*
 * Shared static slot for command-line arguments; it stays null until some code assigns it.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using System;

    public static class CmdLine
	{
		public static String[] Arguments;
    }
}
