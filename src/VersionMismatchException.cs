/*
 * Two exceptions that carry only a message: one for a version mismatch, one for a required
 * restart.
 */
using System;

public class VersionMismatchException : Exception {
	public VersionMismatchException(string message) : base(message) { }
}

public class RestartRequiredException : Exception {
	public RestartRequiredException(string message) : base(message) { }
}
