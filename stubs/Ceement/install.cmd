#!/bin/sh
# Stand-in for Ceement's install.cmd (outside program): records that it ran, in the file HPCF_LOG names.
echo "install.cmd $*" >> "${HPCF_LOG:-HPCF.log}"
