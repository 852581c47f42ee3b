/*
 * Plain holder pairing a name string with a token string.
 */
using System;
using System.Security.Principal;

namespace LotusNotesAgent
{
	public class Security
    {
        public String Name { get; set; }
        public String Token { get; set; }
	}
}
