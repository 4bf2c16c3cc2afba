using System;
using System.Collections.Generic;

namespace RobHttpLib.DRAVEVIO.Robotics.Client
{
    /// <summary>
    /// Enum type designed to encapsulate the value of the HTTP status codes
    /// and give them contextual names.
    /// e.g - OK, Bad Request, Not Found, Unauthorized, Server Error
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Code of the HTTP message with which an instance of 
        /// this status class is associated e.g 100, 404 etc
        /// </summary>
        private int code;


        /// <summary>
        /// Each code has exactly one instance, so Status values can be compared by reference, as
        /// done with ==.
        /// </summary>
        public static readonly Status HTTP_CONTINUE = new Status(100);
        public static readonly Status HTTP_SWITCHING_PROTOCOLS = new Status(101);
        public static readonly Status HTTP_PROCESSING = new Status(102);
        public static readonly Status HTTP_CHECKPOINT = new Status(103);
        public static readonly Status HTTP_REQ_URI_TOO_LONG = new Status(122);
        public static readonly Status HTTP_OK = new Status(200);
        public static readonly Status HTTP_CREATED = new Status(201);
        public static readonly Status HTTP_ACCEPTED = new Status(202);
        public static readonly Status HTTP_NON_AUTHORITATIVE = new Status(203);
        public static readonly Status HTTP_NO_CONTENT = new Status(204);
        public static readonly Status HTTP_RESET_CONTENT = new Status(205);
        public static readonly Status HTTP_MULTIPLE_CHOICE = new Status(300);
        public static readonly Status HTTP_MOVED_PERMANENTLY = new Status(301);
        public static readonly Status HTTP_FOUND = new Status(302);
        public static readonly Status HTTP_BAD_REQUEST = new Status(400);
        public static readonly Status HTTP_UNAUTHORIZED = new Status(401);
        public static readonly Status HTTP_FORBIDDEN = new Status(403);
        public static readonly Status HTTP_NOT_FOUND = new Status(404);
        public static readonly Status HTTP_METHOD_NOT_ALLOWED = new Status(405);
        public static readonly Status HTTP_NOT_ACCEPTABLE = new Status(406);
        public static readonly Status HTTP_REQ_TIMEOUT = new Status(408);
        public static readonly Status HTTP_CONFLICT = new Status(409);
        public static readonly Status HTTP_GONE = new Status(410);
        public static readonly Status HTTP_LENGTH_REQUIRED = new Status(411);
        public static readonly Status HTTP_PRECONDITION_FAILED = new Status(412);
        public static readonly Status HTTP_REQ_ENTITY_TOO_LARGE = new Status(413);
        public static readonly Status HTTP_UNSUPPORTED_MEDIATYPE = new Status(415);
        public static readonly Status HTTP_REQ_RANGE_NOT_SATISFIABLE = new Status(416);
        public static readonly Status HTTP_EXPECTATION_FAILED = new Status(417);
        public static readonly Status HTTP_INTERNAL_SERVER_ERROR = new Status(500);
        public static readonly Status HTTP_NOT_IMPLEMENTED = new Status(501);
        public static readonly Status HTTP_BAD_GATEWAY = new Status(502);
        public static readonly Status HTTP_SERVICE_UNAVAILABLE = new Status(503);
        public static readonly Status HTTP_VERSION_NOT_SUPPORTED = new Status(505);
        /// <summary>
        /// Private lookup table which maps the existing codes with the Status 
        /// objects corresponding to them
        /// </summary>
        private static Dictionary<int, Status> lookup;

        /// <summary>
        /// Static block that initializes the static fields of the Class
        /// </summary>
        static Status()
        {
            // Add throws on a duplicate key, so a second constant with the same code breaks type
            // initialization.
            lookup = new Dictionary<int, Status>();
            lookup.Add(HTTP_CONTINUE.GetCode(), HTTP_CONTINUE);
            lookup.Add(HTTP_SWITCHING_PROTOCOLS.GetCode(), HTTP_SWITCHING_PROTOCOLS);
            lookup.Add(HTTP_PROCESSING.GetCode(), HTTP_PROCESSING);
            lookup.Add(HTTP_CHECKPOINT.GetCode(), HTTP_CHECKPOINT);
            lookup.Add(HTTP_REQ_URI_TOO_LONG.GetCode(), HTTP_REQ_URI_TOO_LONG);
            lookup.Add(HTTP_OK.GetCode(), HTTP_OK);
            lookup.Add(HTTP_CREATED.GetCode(), HTTP_CREATED);
            lookup.Add(HTTP_ACCEPTED.GetCode(), HTTP_ACCEPTED);
            lookup.Add(HTTP_NON_AUTHORITATIVE.GetCode(), HTTP_NON_AUTHORITATIVE);
            lookup.Add(HTTP_NO_CONTENT.GetCode(), HTTP_NO_CONTENT);
            lookup.Add(HTTP_RESET_CONTENT.GetCode(), HTTP_RESET_CONTENT);
            lookup.Add(HTTP_MULTIPLE_CHOICE.GetCode(), HTTP_MULTIPLE_CHOICE);
            lookup.Add(HTTP_MOVED_PERMANENTLY.GetCode(), HTTP_MOVED_PERMANENTLY);
            lookup.Add(HTTP_FOUND.GetCode(), HTTP_FOUND);
            lookup.Add(HTTP_BAD_REQUEST.GetCode(), HTTP_BAD_REQUEST);
            lookup.Add(HTTP_UNAUTHORIZED.GetCode(), HTTP_UNAUTHORIZED);
            lookup.Add(HTTP_FORBIDDEN.GetCode(), HTTP_FORBIDDEN);
            lookup.Add(HTTP_NOT_FOUND.GetCode(), HTTP_NOT_FOUND);
            lookup.Add(HTTP_METHOD_NOT_ALLOWED.GetCode(), HTTP_METHOD_NOT_ALLOWED);
            lookup.Add(HTTP_NOT_ACCEPTABLE.GetCode(), HTTP_NOT_ACCEPTABLE);
            lookup.Add(HTTP_REQ_TIMEOUT.GetCode(), HTTP_REQ_TIMEOUT);
            lookup.Add(HTTP_CONFLICT.GetCode(), HTTP_CONFLICT);
            lookup.Add(HTTP_GONE.GetCode(), HTTP_GONE);
            lookup.Add(HTTP_LENGTH_REQUIRED.GetCode(), HTTP_LENGTH_REQUIRED);
            lookup.Add(HTTP_PRECONDITION_FAILED.GetCode(), HTTP_PRECONDITION_FAILED);
            lookup.Add(HTTP_REQ_ENTITY_TOO_LARGE.GetCode(), HTTP_REQ_ENTITY_TOO_LARGE);
            lookup.Add(HTTP_UNSUPPORTED_MEDIATYPE.GetCode(), HTTP_UNSUPPORTED_MEDIATYPE);
            lookup.Add(HTTP_REQ_RANGE_NOT_SATISFIABLE.GetCode(), HTTP_REQ_RANGE_NOT_SATISFIABLE);
            lookup.Add(HTTP_EXPECTATION_FAILED.GetCode(), HTTP_EXPECTATION_FAILED);
            lookup.Add(HTTP_INTERNAL_SERVER_ERROR.GetCode(), HTTP_INTERNAL_SERVER_ERROR);
            lookup.Add(HTTP_NOT_IMPLEMENTED.GetCode(), HTTP_NOT_IMPLEMENTED);
            lookup.Add(HTTP_BAD_GATEWAY.GetCode(), HTTP_BAD_GATEWAY);
            lookup.Add(HTTP_SERVICE_UNAVAILABLE.GetCode(), HTTP_SERVICE_UNAVAILABLE);
            lookup.Add(HTTP_VERSION_NOT_SUPPORTED.GetCode(), HTTP_VERSION_NOT_SUPPORTED);
        }


        /// <summary>
        /// Creates an instance of this class with the specified code
        /// </summary>
        /// <param name="code">Code that the created instance shall hold</param>
        private Status(int code)
        {
            this.code = code;
        }

        /// <summary>
        /// Returns the code that this instance holds
        /// </summary>
        /// <returns>Code held by this instance</returns>
        public int GetCode()
        {
            return code;
        }


        /// <summary>
        /// Returns the instance of Status that holds the specified code
        /// </summary>
        /// <param name="code">Code for which the instance of Status 
        /// shall be returned</param>
        /// <returns>Instance of Status that holds the given code </returns>
        public static Status Get(int code)
        {
            // Only the listed codes are known; any other code, such as 206 or 504, throws
            // KeyNotFoundException.
            return lookup[code];
        }
    }
}
