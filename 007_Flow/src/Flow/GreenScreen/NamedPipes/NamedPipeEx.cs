/*
 * Declares an internal class with only an empty parameterless constructor.
 */
using System.IO.Pipes;

namespace Flow.GreenScreen.NamedPipes
{
    class NamedPipeEx
    {


        public NamedPipeEx(){}
    }
}
