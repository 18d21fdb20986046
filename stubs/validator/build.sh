#!/usr/bin/env bash
# Builds the validator stand-in into stubs/validator/validator.jar; needs a JDK and Debian's libgoogle-gson-java.
set -e
cd "$(dirname "$0")"
rm -rf classes
javac -cp /usr/share/java/gson.jar -d classes Validator.java
jar cfm validator.jar manifest.txt -C classes .
