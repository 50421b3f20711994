/*
 * An exception that carries only a message, passed to the base Exception.
 */
using System;

public class PokiException : Exception
{
    public PokiException(string message) : base(message) { }
}
